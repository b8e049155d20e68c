using UnityEngine;

[System.Serializable]
public class MapEntry {
	public int LevelID;
	public string MapName;
	public string Name;
}

[CreateAssetMenu]
public class MapProperties : ScriptableObject {

	public MapEntry[] MapInfo;
}
