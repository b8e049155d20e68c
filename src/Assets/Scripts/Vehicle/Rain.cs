using UnityEngine;

// The windshield's rain and its wipers: drops show while it rains and the game runs, on the glass seen
// from the driver's seat or outside; the wipers step through off, slow and fast.
public class Rain : MonoBehaviour
{
	public GameObject InsideDrops;
	public GameObject OutsideDrops;
	public Animator Wipers;

	bool _raining, _paused, _firstPerson;
	int _wipers;

	public void SetRaining(bool rain, bool firstPerson)
	{
		_raining = rain;
		_firstPerson = firstPerson;
		UpdateDrops();
	}

	public void Pause()
	{
		_paused = true;
		UpdateDrops();
	}

	public void Resume()
	{
		_paused = false;
		UpdateDrops();
	}

	public int SwitchWipers()
	{
		_wipers = (_wipers + 1) % 3;
		if (Wipers != null)
			Wipers.SetInteger("Speed", _wipers);
		return _wipers;
	}

	public void SetCamraLocation(bool firstPerson)
	{
		_firstPerson = firstPerson;
		UpdateDrops();
	}

	void UpdateDrops()
	{
		bool show = _raining && !_paused;
		if (InsideDrops != null)
			InsideDrops.SetActive(show && _firstPerson);
		if (OutsideDrops != null)
			OutsideDrops.SetActive(show && !_firstPerson);
	}
}
