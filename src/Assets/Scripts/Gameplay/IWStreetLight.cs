/*
 * Enables every child Light at night and disables it otherwise, once at start, only under an
 * IWGameManager.
 */
using UnityEngine;

public class IWStreetLight : IWAsset
{
    void Start()
    {
        IWGameManager it = GameManager.Instance() as IWGameManager;
        if (it)
        {
            Light[] lights = GetComponentsInChildren<Light>();
            foreach (Light light in lights)
            {
                light.enabled = IWClimate.Instance.Night;
            }
        }
    }
}
