/*
 * Map asset type for fuel stations with no behaviour beyond its base class.
 */
using UnityEngine;

public class IWFuelStation : IWAsset
{
}
