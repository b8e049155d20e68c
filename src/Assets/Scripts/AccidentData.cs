/*
 * Bundles a Vector3 force with an NPCMovement reference, both set once by the constructor.
 */
using UnityEngine;

public class AccidentData
{
    public Vector3 force;
    public NPCMovement npc;

    public AccidentData(Vector3 f, NPCMovement n)
    {
        force = f;
        npc = n;
    }
}
