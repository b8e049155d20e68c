/*
 * Holds only a bus-stop destination type set in the Inspector; it has no behaviour.
 */
using UnityEngine;


public class ValidateBusStops : MonoBehaviour
{
	public IWDestinationType BusStopDestination;
}
