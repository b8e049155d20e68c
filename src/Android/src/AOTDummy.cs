/*
 * Only declares, never assigns, a local of type Dictionary<int,SSChunkData<IList>>.
 */
using System.Collections;
using System.Collections.Generic;
using static SSTools;

public class AOTDummy
{
	public static void Dummy()
	{
		Dictionary<int,SSChunkData<IList> > dict;
	}
}
