/*
 * Renders one car preview into a render texture, on its own layer. Initialize points the camera
 * and light at that layer. SetItemVisible creates the car from the prefab and streams its body
 * meshes through SSBundleManager, tracking each one in _mad; ItemLight stays off until all of them
 * have loaded. SetPaint puts the paint material into the renderer slots listed by the paint data
 * and the vehicle's sections. When the item is unlocked, it also streams the paint texture, and
 * OnPaintLoaded applies it. Hiding destroys the car, unloads all assets and restores the default
 * texture.
 */
using UnityEngine;
using System.Collections.Generic;
using static SSTools;

public class CarPaintManager : MonoBehaviour
{
    public GameObject LockedObject;
    public GameObject CarObject;
    public GameObject CarPrefab;
    public Light ItemLight;
    public Camera ItemCamera;
    public LCDHelper LCD;

    private int _layer;
    private SSAssetData _ad;
    private PaintProperties _current;
    private Texture2D _defaultPaint;
    private VehicleProperties _vehicle;

    /// <summary>
    /// While locked, SetItemVisible creates no car and SetPaint streams no texture.
    /// </summary>
    private bool _locked = true;
    private string _meshasset;
    private string _meshobj;

    /// <summary>
    /// Links each requested mesh handle to its StreamingMeshData, so OnMeshLoaded can find the
    /// object the mesh belongs to.
    /// </summary>
    private Dictionary<SSAssetData, StreamingMeshData> _mad = new Dictionary<SSAssetData, StreamingMeshData>();

    public void SetLocked(bool locked)
    {
        _locked = locked;

        if (CarObject)
        {
            CarObject.SetActive(!locked);
        }
        LockedObject.SetActive(locked);
    }

    public void Initialize(int layer, RenderTexture rtex, Texture2D defaultPaint)
    {
        _defaultPaint = defaultPaint;
        _layer = layer;
        ItemCamera.targetTexture = rtex;
        // The mask has only the given layer's bit set. For example, layer 8 gives 256, so the
        // camera and light affect only this item.
        ItemCamera.cullingMask = 1 << layer;
        ItemLight.cullingMask = 1 << layer;

        ItemCamera.cullingMask = 1 << layer;

        // Moves the whole hierarchy onto the layer so the item camera can see it.
        NGUITools.SetLayer(gameObject, layer);
    }

    public void SetPaint(PaintProperties pp)
    {
        // The previous paint is kept so its loaded base texture can be shown on the new material.
        PaintProperties cp = _current;

        _current = pp;
        
		VehicleProperties vp = pp.Vehicle;

		foreach(CustomPaintData pd in pp.PaintData)
		{ 
			// find the renderer
			string str = pd.RendererObject;
			// A RendererObject of the form "parent:child" is searched under the named parent. A
			// colon at index 0 counts as no prefix, and the whole string is searched from this
			// transform.
			int colon = str.IndexOf(':');

			Transform parent = transform;
			if (colon > 0)
			{
				parent = SSTools.FindChildTransform(str.Substring(0, colon), transform);
				// A missing parent ends the whole method. _current is already changed by then, but
				// the remaining entries, the sections and the texture load are skipped.
				if (parent == null)
					return;

				str = str.Substring(colon + 1);
			}

			Transform rt = SSTools.FindChildTransform(str, parent);

			if (rt != null)
			{
				Renderer r = rt.GetComponent<Renderer>();

				Material[] mats = r.sharedMaterials;

				// MaterialSlot must be a valid index into the renderer's material array.
				mats[pd.MaterialSlot] = pp.Mat;

				// Only the first paint entry also receives the vehicle's turn, brake and reverse
				// slots; a negative slot means the vehicle has none.
				if (pd == pp.PaintData[0])
				{
					if (vp.DirLeftSlot >= 0)
						mats[vp.DirLeftSlot] = pp.Mat;
					if (vp.DirRightSlot >= 0)
						mats[vp.DirRightSlot] = pp.Mat;
					if (vp.BrakePaintSlot >= 0)
						mats[vp.BrakePaintSlot] = pp.Mat;
					if (vp.ReversePaintSlot >= 0)
                        mats[vp.ReversePaintSlot] = pp.Mat;
                }

				// The modified array has to be assigned back before the renderer uses the new
				// slots.
				r.sharedMaterials = mats;

                // Until OnPaintLoaded arrives, the new material shows the previous paint's
                // texture, or _defaultPaint on the first paint.
                if (cp != null)
                {
                    pp.Mat.SetTexture("_BaseTex", cp.Mat.GetTexture("_BaseTex"));
                }
                else
                {
                    pp.Mat.SetTexture("_BaseTex", _defaultPaint);
                }
            }
		}

		if (vp.Sections != null && vp.Sections.Length > 0)
		{
			foreach (ExtraSection es in vp.Sections)
			{ 
				// PaintDataIdx selects which paint entry's renderer path the section uses; only
				// the section's own light slots are painted.
				CustomPaintData cpd = pp.PaintData[es.PaintDataIdx];

				// find the renderer
				string str = cpd.RendererObject;
				int colon = str.IndexOf(':');

				Transform parent = transform;
				if (colon > 0)
				{
					parent = SSTools.FindChildTransform(str.Substring(0, colon), transform);
					if (parent == null)
						return;

					str = str.Substring(colon + 1);
				}

				Transform rt = SSTools.FindChildTransform(str, parent);

				if (rt != null)
				{
					Renderer r = rt.GetComponent<Renderer>();

					Material[] mats = r.sharedMaterials;


					if (es.BrakePaintSlot >= 0)
						mats[es.BrakePaintSlot] = pp.Mat;

					if (es.DirLeftSlot >= 0)
						mats[es.DirLeftSlot] = pp.Mat;
					if (es.DirRightSlot >= 0)
						mats[es.DirRightSlot] = pp.Mat;
					if (es.ReversePaintSlot >= 0)
						mats[es.ReversePaintSlot] = pp.Mat;

					r.sharedMaterials = mats;
				}
			}
		}

		// The previous texture handle is unloaded before the new request, so only one paint
		// texture is held at a time.
		if (string.IsNullOrEmpty(pp.Asset) == false && !_locked)
		{ 
			if (_ad != null)
			{
				SSBundleManager.Instance.Unload(_ad);
			}

			_ad = SSBundleManager.Instance.GetAsset<Texture2D>(pp.Asset, OnPaintLoaded);
		}
    }

    private void OnPaintLoaded(object args)
    {
        SSAssetData ad = args as SSAssetData;

        // The texture goes to whichever paint is current when loading finishes; after hiding,
        // _current is null and the texture is not applied.
        if (_current != null)
        {
            _current.Mat.SetTexture("_BaseTex", ad.AsTexture2D);
        }
    }
    private void OnMeshLoaded(object args)
    {
        SSAssetData ad = args as SSAssetData;

        if (CarObject != null)
        {
            // Handles removed when _mad was cleared are ignored here.
            if (_mad.ContainsKey(ad))
            {
                StreamingMeshData smd = _mad[ad];

                // The mesh goes to BodyMeshObject, or to the object named like the asset when
                // BodyMeshObject is empty.
                Transform rt = SSTools.FindChildTransform(string.IsNullOrEmpty(smd.BodyMeshObject) ? ad.name : smd.BodyMeshObject, CarObject.transform);

                if (rt)
                {
                    MeshFilter mf = rt.GetComponent<MeshFilter>();
                    mf.sharedMesh = ad.AsMesh;
                }
            }
        }

        // Checked after every mesh load, so the light comes on with the last mesh.
        ItemLight.enabled = IsMeshesLoaded();
    }

    private bool IsMeshesLoaded()
    {
        // An empty _mad counts as fully loaded.
        foreach(SSAssetData ad in _mad.Keys)
        {
            if (ad.asset == null)
                return false;
        }

        return true;
    }

    public GameObject RenderParent
    {
        get
        {
            return gameObject;
        }
    }

    public void SetItemVisible(VehicleProperties vp, bool visible)
    {
        _vehicle = vp;

        if (visible)
        {
            // The car is created only once per show, and only when the item is unlocked; it is
            // turned 135 degrees about Y.
            if (!CarObject && !_locked)
            {
                CarObject = Instantiate(CarPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                CarObject.transform.parent = transform;
                CarObject.transform.localPosition = Vector3.zero;
                CarObject.transform.localRotation = Quaternion.Euler(0, 135, 0);

                NGUITools.SetLayer(CarObject, _layer);

                LCD = CarObject.GetComponentInChildren<LCDHelper>();

                if (vp.MeshAssets != null && vp.MeshAssets.Length > 0)
                {
                    ItemLight.enabled = false;

                    // Handles left from an earlier vehicle are released before the new meshes are
                    // requested.
                    foreach (SSAssetData ad in _mad.Keys)
                    {
                        SSBundleManager.Instance.Unload(ad);
                    }
                    _mad.Clear();

                    for (int i = 0; i < vp.MeshAssets.Length; i++)
                    {
                        StreamingMeshData md = vp.MeshAssets[i];
                        SSAssetData ad = SSBundleManager.Instance.GetAsset<Mesh>(md.BodyAsset, OnMeshLoaded);

                        _mad.Add(ad, md);
                    }
                }
                else
                {
                    ItemLight.enabled = true;
                }

            }
        }
        else
        {
            if (CarObject)
            {
                DestroyImmediate(CarObject);
                CarObject = null;
            }

            // Hiding releases the paint texture, puts the default texture back on the last paint
            // material and unloads every streamed mesh.
            SSBundleManager.Instance.Unload(_ad);
            _ad = null;

            if (_current != null)
            {
                _current.Mat.SetTexture("_BaseTex", _defaultPaint);
                _current = null;
            }

            foreach(SSAssetData ad in _mad.Keys)
            {
                SSBundleManager.Instance.Unload(ad);
            }
            _mad.Clear();
        }

        // The active state follows visible, so a hidden item is not rendered.
        gameObject.SetActive(visible);
    }

    private bool ParseVehicleAsset(string asset, out string bundle, out string obj)
    {
        bundle = null;
        obj = null;

        if (string.IsNullOrEmpty(asset))
            return false;

        // Splits at the first '|'. For example, "cars|body" gives bundle "cars" and object "body";
        // an empty string or one without '|' returns false with both outputs null.
        int idx = asset.IndexOf('|');

        if (idx >= 0)
        {
            bundle = asset.Substring(0, idx);
            obj = asset.Substring(idx+1);
                
            return true;
        }

        return false;
    }
}
