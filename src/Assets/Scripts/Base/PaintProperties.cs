/*
 * Holds one vehicle paint option: its name, unlock cost, sprite and asset names, a material, and
 * the renderer and material slot of each paint entry; Awake caches the nearest parent
 * VehicleProperties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CustomPaintData
{
	public int MaterialSlot;

	public string RendererObject;
}

public class PaintProperties : MonoBehaviour
{
	public string Name;

	public int UnlockCost;

	public string SpriteName;

	public string Asset;

	public Material Mat;

	public CustomPaintData[] PaintData;

	private VehicleProperties _vehicle;

	public VehicleProperties Vehicle
	{
		get
		{
			return _vehicle;
		}
	}

	private void Awake()
	{
		_vehicle = GetComponentInParent<VehicleProperties>();
	}

	public object Data
	{
		get
		{
			List<int> list = new List<int>();
			return list;
		}
		set
		{
		}
	}
}
