/*
 * Requires a MeshRenderer and, on Start, caches the bus game manager and the TrafficLogic found up
 * its parent chain.
 */
using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
public class TrafficLogicHelper : MonoBehaviour {

	
	void Start () {
		_bgm = (GameManager.Instance() as BusGameManager);
		
		_traffic = NGUITools.FindInParents<TrafficLogic>(transform);
	}
	
	void OnBecameVisible() {
		// visible
		
	}
	void OnBecameInvisible() {
		// not visible

	}
	
	private TrafficLogic _traffic;
	private BusGameManager _bgm;

}
