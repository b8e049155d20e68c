/*
 * Tracks which NPC agents have claimed this object and reports it available while fewer than
 * AgentLimit hold it; adding an agent already present changes nothing and returns false.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class NPCAgentTarget : MonoBehaviour {

    public int AgentLimit = 1;
    private HashSet<NPCAgent> _agent = new HashSet<NPCAgent>();
    
    public bool IsAvailable() {
        return _agent.Count < AgentLimit;
    }

    public bool IsAgentTarget(NPCAgent agent) {
        return _agent.Contains(agent);
    }
        
    public bool AddAgent(NPCAgent agent) {
        return _agent.Add(agent);
    }

    public bool RemoveAgent(NPCAgent agent) {
        return _agent.Remove(agent);
    }

    public int GetAgentCount() {
        return _agent.Count;
    }
    
}
