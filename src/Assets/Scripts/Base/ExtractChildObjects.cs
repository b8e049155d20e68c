/*
 * Holds a main object and a list of objects as inspector references; it has no behaviour of its
 * own.
 */
using UnityEngine;

public class ExtractChildObjects : MonoBehaviour
{
	public GameObject MainObject;
	public GameObject[] Objects;

	public ExtractChildObjects ()
	{
	}
}
