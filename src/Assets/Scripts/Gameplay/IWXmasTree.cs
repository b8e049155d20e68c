/*
 * Blinks tree lights by putting the next material from Mats into one slot of LightsRenderer every
 * CycleTime seconds, wrapping round.
 */
using UnityEngine;

public class IWXmasTree : IWAsset
{
    public Renderer LightsRenderer;
    public float CycleTime = 1f;
    public Material[] Mats;
    public int MaterialSlot;
    int _midx = 0;
    float _changeTime;

    public void Start()
    {
        _changeTime = Time.time + CycleTime;
    }

    public void Update()
    {
        if (Time.time > _changeTime)
        {
            _changeTime = Time.time + CycleTime;
            _midx++;
            // Wraps the index: with three materials it runs 1, 2, 0, so the first change shows
            // Mats[1].
            _midx = _midx % Mats.Length;
            // The renderer's material array is edited as a whole and assigned back, since changing
            // the returned array alone does not update the renderer.
            var materials = LightsRenderer.sharedMaterials;
            materials[MaterialSlot] = Mats[_midx];
            LightsRenderer.sharedMaterials = materials;
        }
    }
}
