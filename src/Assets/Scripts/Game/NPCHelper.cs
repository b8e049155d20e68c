/*
 * Forwards this renderer's visibility changes to the assigned NPC through SetVisible.
 */
using UnityEngine;

public class NPCHelper : MonoBehaviour {
    
    public IWNPCMovement NPC;
    
    void OnBecameVisible() {
        NPC.SetVisible(true);
    }
    
    void OnBecameInvisible() {
        NPC.SetVisible(false);
    }
}
