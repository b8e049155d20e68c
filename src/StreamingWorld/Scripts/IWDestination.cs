/*
 * Holds a destination's type, traffic waypoint, asset and access direction. _accessFrom is
 * serialized but hidden from the inspector, so it is set through AccessFrom.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IWDestination : MonoBehaviour
{
	public	IWDestinationType	Type = IWDestinationType.IWDestination1;
	public	TrafficWaypoint	Waypoint;
	[SerializeField, HideInInspector]
	private	IWDirection	_accessFrom;
	public	IWAsset	Asset;
	
	public	IWDirection	AccessFrom
	{
		get
		{
			return _accessFrom;
		}
		set
		{
			_accessFrom = value;
		}
	}
}
