using System;

// An asset and its low quality twin.
[Serializable]
public class IWQualityData
{
	public IWAsset Normal;
	public IWAsset Low;
}

// Picks which of an asset's twins a cell places: the normal one, or on low quality every other one low.
public class IWQuality
{
	readonly int _normal, _low;
	int _count;

	public IWQuality(int normalId, int lowId)
	{
		_normal = normalId;
		_low = lowId;
	}

	public void Reset()
	{
		_count = 0;
	}

	public int GetNextPrefabId(int quality)
	{
		return quality == 0 || _count++ % 2 == 1 ? _normal : _low;
	}
}
