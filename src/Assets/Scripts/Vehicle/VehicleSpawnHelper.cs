using UnityEngine;

// Marks a spawned vehicle that has no bus input of its own.
public class VehicleSpawnHelper : MonoBehaviour
{
}
