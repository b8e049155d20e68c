using UnityEngine;

// One cell of a route the player draws: where it is, the side it is entered by and left by, its mark on
// the map, and its neighbours on the route.
public class CellRouteData
{
	public IWCellData CD;
	public int X;
	public int Y;
	public IWCell Cell;
	public IWDirection Entry;
	public IWDirection Exit;
	public GameObject GO;
	public CellRouteData Prev;
	public CellRouteData Next;
	public bool Stop;

	public CellRouteData(IWCellData cd, int x, int y, IWCell cell, IWDirection entry, GameObject go)
	{
		CD = cd;
		X = x;
		Y = y;
		Cell = cell;
		Entry = entry;
		GO = go;
	}
}
