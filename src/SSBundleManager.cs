using System.Collections.Generic;
using UnityEngine;

// An asset asked for by name; asset is null until it has loaded.
public class SSAssetData
{
	public string name;
	public System.Type type;
	public Object asset;
	public SSTools.CallbackArg callback;

	public Texture2D AsTexture2D
	{
		get { return asset as Texture2D; }
	}

	public Mesh AsMesh
	{
		get { return asset as Mesh; }
	}
}

// Streams assets for the menu and the levels: GetAsset queues a request, Tick loads one a frame and
// calls back with its SSAssetData.
public class SSBundleManager
{
	private static SSBundleManager _instance;

	private List<SSAssetData> _queue = new List<SSAssetData>();

	public static SSBundleManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new SSBundleManager();
			return _instance;
		}
	}

	public SSAssetData GetAsset<T>(string name, SSTools.CallbackArg callback) where T : Object
	{
		SSAssetData ad = new SSAssetData();
		ad.name = name;
		ad.type = typeof(T);
		ad.callback = callback;
		_queue.Add(ad);
		return ad;
	}

	public void Unload(SSAssetData ad)
	{
		if (ad == null)
			return;

		_queue.Remove(ad);
		ad.asset = null;
	}

	public void Tick()
	{
		if (_queue.Count == 0)
			return;

		SSAssetData ad = _queue[0];
		_queue.RemoveAt(0);
		ad.asset = Resources.Load(ad.name, ad.type);

		if (ad.callback != null)
			ad.callback(ad);
	}

	// Called before a level loads: drop the requests and free what is no longer used.
	public void UnloadAll()
	{
		_queue.Clear();
		Resources.UnloadUnusedAssets();
	}
}
