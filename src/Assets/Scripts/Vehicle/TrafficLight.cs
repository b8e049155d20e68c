/*
 * Drives a traffic light's three lamp objects by activating and deactivating them.
 */
using UnityEngine;

public class TrafficLight : MonoBehaviour
{
    public GameObject GreenLight;
    public GameObject YellowLight;
    public GameObject RedLight;

    /// <summary>
    /// Each single-color setter leaves exactly one lamp on; TurnOffLights leaves none.
    /// </summary>
    public void SetGreen()
    {
        GreenLight.SetActive(true);
        RedLight.SetActive(false);
        YellowLight.SetActive(false);
    }

    public void SetRed()
    {
        GreenLight.SetActive(false);
        RedLight.SetActive(true);
        YellowLight.SetActive(false);
    }

    public void SetYellow()
    {
        GreenLight.SetActive(false);
        RedLight.SetActive(false);
        YellowLight.SetActive(true);
    }

    public void TurnOffLights()
    {
        GreenLight.SetActive(false);
        RedLight.SetActive(false);
        YellowLight.SetActive(false);
    }

	/// <summary>
	/// Unlike the fixed setters, this allows any combination of lamps at once, such as red with
	/// yellow.
	/// </summary>
	public void SetLights(bool red, bool yellow, bool green)
	{
        GreenLight.SetActive(green);
        RedLight.SetActive(red);
        YellowLight.SetActive(yellow);
	}
}
