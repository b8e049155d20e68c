/*
 * Hands each arriving passenger a random target from NextTargets, never the same one twice, until
 * Reset puts the used targets back; when none remain, GetNextTarget returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class TruckEntryTarget : NPCMovementTarget
{
    List<NPCMovementTarget> _usedTargets = new List<NPCMovementTarget>();
    List<NPCMovementTarget> _targets = new List<NPCMovementTarget>();

    void Start()
    {
        // The pool is filled once from NextTargets at Start.
        _targets.AddRange(NextTargets);
    }

    public override NPCMovementTarget GetNextTarget(NPCMovement npc)
    {
        if (_targets.Count == 0)
            return null;

        NPCMovementTarget target = _targets[Random.Range(0, _targets.Count)];
        _usedTargets.Add(target);
        _targets.Remove(target);

        return target;
    }

    public override void Reset()
    {
        base.Reset();

        // return targets to be reused by next passengers
        _targets.AddRange(_usedTargets);
        _usedTargets.Clear();
    }
}
