/*
 * Stores an upgrade's name, unlock cost, active flag and sprite name, and in Awake finds the
 * VehicleProperties on this object or a parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UpgradeProperties : MonoBehaviour
{
	public string Name;
	public int UnlockCost;
	public bool Active;
	public string SpriteName;

	VehicleProperties _vehicle;

    public object Data
    {
        get
        {
            List<object> upgrade = new List<object> { Active ? 1 : 0 };

            return upgrade;
        }
        set
        {
            System.Collections.IList upgrade = (value as System.Collections.IList);

            // The setter expects a list whose first element is a boxed long; 1 sets Active and any
            // other value clears it.
            Active = ((long)upgrade[0] == 1);
        }
    }

	public VehicleProperties Vehicle
	{
		get { return _vehicle; }
	}

	void Awake()
	{
		_vehicle = GetComponentInParent<VehicleProperties>();
	}
}
