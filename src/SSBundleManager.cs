using UnityEngine;

// Streams assets for the menu and the levels.
public class SSBundleManager
{
	private static SSBundleManager _instance;

	public static SSBundleManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new SSBundleManager();
			return _instance;
		}
	}

	// Called before a level loads: free what is no longer used.
	public void UnloadAll()
	{
		Resources.UnloadUnusedAssets();
	}
}
