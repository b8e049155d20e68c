/*
 * Attaches free string, int, float and object values to a GameObject.
 */
using UnityEngine;

public class Tag : MonoBehaviour
{
	public string StringValue;
	public int IntValue;
	public float FloatValue;
	public object ObjectValue;
}
