/*
 * Holds two inspector-assigned arrays of LCDText components, named Long and Short.
 */
using UnityEngine;

public class LCDHelper : MonoBehaviour {

	public LCDText[]	Long;
	public LCDText[]	Short;
}
