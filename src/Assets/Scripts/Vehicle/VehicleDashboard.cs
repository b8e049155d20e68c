using UnityEngine;

// The cab's dashboard: its turn signal lamps share the signals' materials; the needles show from the driver's seat.
public class VehicleDashboard : MonoBehaviour
{
	public Renderer LeftSignal;
	public Renderer RightSignal;
	public GameObject[] Needles = new GameObject[0];

	public void Initialize(Material left, Material right)
	{
		if (LeftSignal != null)
			LeftSignal.material = left;
		if (RightSignal != null)
			RightSignal.material = right;
	}

	public void ShowNeedles(bool show)
	{
		foreach (GameObject n in Needles)
			n.SetActive(show);
	}
}
