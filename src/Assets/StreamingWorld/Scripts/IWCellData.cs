/*
 * Holds a cell's prefab id, destination asset ids, altitude, placed assets and NPC spawn settings,
 * and converts them to and from a dictionary with short keys. Assets and NPC targets supply their
 * own nested Data.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class IWCellData
{
	public	int	prefabid;
	public	IWCell	cell;
	public	uint	randomseed;
	public	bool	destinations;
	public	int	altitude;
	public	BetterList<int>	destassets;
	public	BetterList<IWNPCData>	npctargets;
	public	int	maxnpcs;
	public	int	minnpcs;
	public	IWSubLevel	sublevel;

	public	BetterList<IWAssetData>	assets = new BetterList<IWAssetData>();
	
	public	IWCellData(int prefid, IWCell c)
	{
		prefabid = prefid;
		cell = c;
	}
	
	public	override	string	ToString()
	{
		return prefabid.ToString();
	}

	/// <summary>
	/// Only non-default values are written: for example, prefabid 7 with altitude 0 and no
	/// destinations, assets or targets yields just {"id": 7}. "npcs" appears only when targets
	/// exist, so min and max set alone are not kept.
	/// </summary>
	public	IDictionary	Data
	{
		get
		{
			Dictionary<string, object>	data = new Dictionary<string, object>();
			data.Add("id", prefabid);
			if (destinations)
			{
				List<int>	lst = new List<int>();
				foreach (int i in destassets)
					lst.Add(i);
				data.Add("dst", lst);
			}
			if (altitude != 0)
				data.Add("alt", altitude);
			if (assets.Count > 0)
			{
				List<object>	alst = new List<object>();
				foreach (IWAssetData ad in assets)
				{
					alst.Add(ad.Data);
				}
				data.Add("assets", alst);
			}
			if (npctargets != null && npctargets.Count > 0)
			{
				Dictionary<string, object>	ndata = new Dictionary<string, object>();
				ndata.Add("min", minnpcs);
				ndata.Add("max", maxnpcs);
				List<IList>	nlst = new List<IList>();
				foreach (IWNPCData tar in npctargets)
				{
					nlst.Add(tar.Data);
				}
				ndata.Add("targets", nlst);
				data.Add("npcs", ndata);
			}
			
			return data;
		}
		// Each absent key resets its field to the default that the getter omits, mirroring the
		// getter. Existing lists are cleared and refilled rather than replaced.
		set
		{
			IDictionary	data = (IDictionary)value;
			prefabid = SSTools.GetDictInt("id", data);
			if (data.Contains("dst"))
			{
				destinations = true;
				IList	lst = (data["dst"]) as IList;
				if (lst != null)
				{
					if (destassets == null)
						destassets = new BetterList<int>();
					else
						destassets.Clear();
					// Each element must be a boxed long, because the (int)(long) cast throws on a
					// boxed int.
					foreach (object dest in lst)
						destassets.Add((int)(long)dest);
				}
			}
			else
			{
				destinations = false;
				if (destassets != null)
					destassets.Clear();
			}
			if (data.Contains("alt"))
				altitude = SSTools.GetDictInt("alt", data);
			else
				altitude = 0;
			if (data.Contains("assets"))
			{
				IList	alst = (data["assets"]) as IList;
				assets.Clear();
				foreach (IList ad in alst)
				{
					IWAssetData	asset = new IWAssetData();
					asset.Data = ad;
					assets.Add(asset);
				}
			}
			else
				assets.Clear();
			if (data.Contains("npcs"))
			{
				IDictionary	
					ndata = (data["npcs"]) as IDictionary;
				minnpcs = SSTools.GetDictInt("min", ndata);
				maxnpcs = SSTools.GetDictInt("max", ndata);
				// The "npcs" dictionary must carry a "targets" list, and each entry in it is an
				// IList handed to IWNPCData.
				IList	nlst = (ndata["targets"]) as IList;
				if (npctargets == null)
					npctargets = new BetterList<IWNPCData>();
				else
					npctargets.Clear();
				foreach (IList t in nlst)
				{
					IWNPCData	tar = new IWNPCData();
					tar.Data = t;
					npctargets.Add(tar);
				}
			}
			else
			{
				minnpcs = 0;
				maxnpcs = 0;
				if (npctargets != null)
					npctargets.Clear();
			}
		}
	}
}
