using System.Collections;
using UnityEngine;

// What kind of prop a streamed asset is; assets of one type can stand in for each other.
public enum IWAssetType
{
	Prop,
	Stop,
	Marker
}

// A prop placed in a streamed cell from the map: a bus or taxi stop, a checkpoint, a light, a tree...
public class IWAsset : MonoBehaviour
{
	public IWAssetType Type;
	public int PrefabId;
	[HideInInspector] public int Idx;

	Transform _transf;

	public Transform Transf { get { return _transf != null ? _transf : (_transf = transform); } }

	/// <summary>Takes the asset's own data from the map (an IList for the assets that have any).</summary>
	public virtual void DeSerializeCustom(object custom)
	{
	}

	public virtual object SerializeCustom()
	{
		return null;
	}

	public virtual void Show(bool visible)
	{
		gameObject.SetActive(visible);
	}
}

// An asset's place in a cell of the map, as the map file lists it:
// [prefabid, idx, x, z, yaw, custom, y, pitch, roll] (the last three only where not 0).
public class IWAssetData
{
	public int prefabid;
	public int idx;
	public float pos0, pos1, pos2;
	public float rot, rot1, rot2;
	public object custom;

	public IList Data
	{
		get
		{
			ArrayList l = new ArrayList { prefabid, idx, pos0, pos1, rot, custom };
			if (pos2 != 0f || rot1 != 0f || rot2 != 0f)
			{
				l.Add(pos2);
				l.Add(rot1);
				l.Add(rot2);
			}
			return l;
		}
		set
		{
			prefabid = System.Convert.ToInt32(value[0]);
			idx = System.Convert.ToInt32(value[1]);
			pos0 = System.Convert.ToSingle(value[2]);
			pos1 = System.Convert.ToSingle(value[3]);
			rot = System.Convert.ToSingle(value[4]);
			custom = value.Count > 5 ? value[5] : null;
			if (value.Count > 8)
			{
				pos2 = System.Convert.ToSingle(value[6]);
				rot1 = System.Convert.ToSingle(value[7]);
				rot2 = System.Convert.ToSingle(value[8]);
			}
		}
	}
}
