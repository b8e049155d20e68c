/*
 * Manages the local player's car: it picks a spawn point from LocalSpawnPoints, places it on
 * ground found below, instantiates the vehicle prefab there and keeps that instance for
 * LocalVehicle. The Unity lifecycle overrides only pass through to GameManager.
 */
using UnityEngine;
using System;

public class CarGameManager : GameManager
{
	public Light DirectionalLight;
	public Camera MainCamera;
	protected GameObject _localVehicle;

	public int LocalTestVehicle = -1;

	public CarGameManager ()
	{
	}

	public GameObject LocalVehicle { get { return _localVehicle; } }

	protected override void Awake ()
	{
		base.Awake ();
	}

	/// <summary>
	/// Tries each spawn point in turn, pushing it back 2 units times the attempt number, and
	/// returns the first one PossibleCollision accepts. Setting attempt to 100 ends the outer loop.
	/// LocalSpawnPoints must not be empty.
	/// </summary>
	protected virtual Transform GetSpawnPoint ()
	{
		GameObject spawn = null;
		for (int attempt = 0; attempt < 10; attempt++) {
			foreach (GameObject go in LocalSpawnPoints) {
				spawn = go;
				spawn.transform.Translate (Vector3.back * 2f * attempt);
				Vector3 pos = spawn.transform.position;
				if (PossibleCollision (pos)) {
					continue;
				}
				attempt = 100;
				break;
			}
		}
		return spawn.transform;
	}

	/// <summary>
	/// Does nothing if a vehicle already exists. The spawn point is moved for placement and then
	/// put back. Errors are logged, not thrown.
	/// </summary>
	protected virtual void SpawnLocalVehicle (int vehicleID)
	{
		try {
			if (_localVehicle != null) {
				return;
			}
			Transform spawnPoint = GetSpawnPoint ();
			Vector3 origPos = spawnPoint.position;

			RaycastHit fhit;
			// Casts up to 10 units down against layer 12 only and lifts the hit point 0.8 up. With
			// no hit, the unchanged position is used.
			if (Physics.Raycast (origPos, Vector3.down, out fhit, 10, 1 << 12)) {
				spawnPoint.position = fhit.point;
				spawnPoint.Translate (0.8f * Vector3.up);
			}
			_localVehicle = Instantiate (GameData.GetVehicle (vehicleID).Prefab, spawnPoint.position, spawnPoint.rotation);
			_localVehicle.SetActive (true);
			//restore original position
			spawnPoint.position = origPos;
		} catch (System.Exception e) {
			Debug.LogException(e);
		}
	}

	public virtual TrafficWaypoint GetPlayerVehicleWaypoint ()
	{
		return null;
	}

	private bool PossibleCollision (Vector3 pos)
	{
		return false;
	}

	protected override void Start ()
	{
		base.Start ();
	}

	

	protected override void Update ()
	{
		base.Update ();
	}

	public override void EnableCharacter (bool enable, bool input)
	{
		
	}
}
