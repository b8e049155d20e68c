/*
 * Holds a BusInputManager reference; its OnOpenDoor(int) handler does nothing.
 */
using UnityEngine;

public class BusDoorCallback : MonoBehaviour {
    public BusInputManager Bus;

    void OnOpenDoor(int val)
    {
    }
}
