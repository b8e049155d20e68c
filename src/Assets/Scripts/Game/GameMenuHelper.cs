using UnityEngine;

// The driving scene's HUD: its buttons, labels and panels, for the managers and the vehicle to wire.
public class GameMenuHelper : MonoBehaviour
{
	public UIButton DevCompleteMission;
	public UIButton ExitButton;
	public UIButton QuitYes;
	public UIButton QuitNo;
	public UIButton PausePhoto;
	public UIButton ReplayPhoto;
	public UIButton DriverCamera;
	public UIButton Hazards;
	public UIButton HandBrake;
	public GameObject HandBrakeParent;
	public UIButton AdjustSeatBtn;
	public UIButton Headlights;
	public UIButton Wipers;
	public UIButton Minimap;
	public UIButton RouteMakerBtn;
	public UILabel CameraName;
	public UILabel RouteDistance;
	public GameObject RequestStop;
	public ObjectAnimation PassengerMoving;
	public AdjustSeatUI AdjustSeat;
	public RouteMaker RouteMaker;

	public static GameMenuHelper Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}
}
