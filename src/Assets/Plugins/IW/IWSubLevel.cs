using System;
using System.Collections;

// Another map merged into the level's own at an offset in cells: {"name": "<resource>.iw", "x": 0, "y": 0}.
[Serializable]
public class IWSubLevel
{
	public string Name;
	public int X;
	public int Y;
	public bool LoadCells;
	public bool LoadAssets;

	public IWSubLevel(IDictionary d)
	{
		Name = SSTools.GetDictString("name", d);
		X = SSTools.GetDictInt("x", d);
		Y = SSTools.GetDictInt("y", d);
	}

	/// <summary>The level's key of the sub-level's cell "x_y".</summary>
	public string GetKey(string localKey)
	{
		int i = localKey.IndexOf("_");
		return (int.Parse(localKey.Substring(0, i)) + X) + "_" + (int.Parse(localKey.Substring(i + 1)) + Y);
	}
}
