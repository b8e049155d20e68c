/*
 * Waypoint for NPCMovement objects: Begin and Finish add and remove an NPC from the occupant list,
 * and GetNextTarget picks a random next waypoint, or null when none exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class NPCMovementTarget : MonoBehaviour {

    public NPCMovementTarget[] NextTargets;
    public bool ChangeParent;
    public Transform Parent;
    public bool SnapFinalTarget;
    public float MinDistance = 0.5f;
    protected List<NPCMovement> _npcs = new List<NPCMovement>();
    
    public virtual NPCMovementTarget GetNextTarget(NPCMovement npc) {
        if (NextTargets == null || NextTargets.Length == 0) {
            return null;
        }
        // The int overload of Random.Range excludes its maximum, so indices 0 to Length-1 are
        // chosen.
        return NextTargets[UnityEngine.Random.Range(0, NextTargets.Length)];
    }
    
    public virtual void Finish(NPCMovement npc) {
        _npcs.Remove(npc);   
    }

    public virtual void Begin(NPCMovement npc) {
        _npcs.Add(npc);
    }

    public virtual void Reset() {
        
    }
}
