using System.Collections;
using System.Collections.Generic;
using SSTools;

public class AOTDummy
{
	public static void Dummy()
	{
		Dictionary<int,SSChunkData<IList> > dict;
	}
}
