/*
 * Holds a distance and a height value, with no behaviour.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour {
	public float Distance;
	public float Height;
}
