/*
 * Photo gallery over a wrapping, centering scroll list. Initialize collects the JPEG file names
 * that contain "PTS" and sorts them by their trailing number, highest first. Each time the wrap
 * list fills an item, OnInitializeItem queues a load and pauses loading. When centering finishes,
 * loading resumes a quarter second later, and Update then decodes one queued file every 0.05
 * seconds into the item's texture. Deleting a photo removes the file and its entry, then redraws,
 * which queues fresh loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pending load: the item's texture widget, its loading indicator and the index into the file
/// list.
/// </summary>
public class PhotoData {
    public GameObject loading;
    public UITexture ui_tex;
    public int imageidx;
}

public class PhotosSheet : MenuSheet {
    // Inspector properties
    public UIGrid Grid;
    public SSWrapContent Wrap;
    public UICenterOnChild CoC;
    public GameObject ItemPrefab;

    // Protected properties
    protected List<string> _files = new List<string>();
    protected Queue<PhotoData> _loadQueue = new Queue<PhotoData>();
    /// <summary>
    /// Time after which Update may load the next queued photo. Zero stops loading.
    /// </summary>
    protected float _loadTime;

    protected override void Update() {
        base.Update();
        
        // At most one image is decoded per frame, spread out over time so scrolling stays smooth.
        if (_loadTime > 0.0f && _loadTime < Time.time) {
            if (_loadQueue.Count > 0) {
                // Grab queued texture info
                PhotoData p = _loadQueue.Dequeue();

                // Load bytes
                byte[] bytes = UnifiedIO.File.ReadBytes(_files[p.imageidx]);

                // Attempt to reuse 2D texture
                Texture2D tex = null;
                if (p.ui_tex.mainTexture != null) {
                    tex = p.ui_tex.mainTexture as Texture2D;
                } else {
                    // LoadImage resizes the texture to the image, so 1024 x 768 is only a starting
                    // size.
                    tex = new Texture2D(1024, 768);
                }
                
                // Load image to existing texture
                ImageConversion.LoadImage(tex, bytes);
                p.ui_tex.mainTexture = tex;
                p.loading.SetActive(false);

				// Try to load image as soon as possible
				_loadTime = Time.time + 0.05f;
			}
        }
    } // Update()

    public override void DeactivateSheet() {
        base.DeactivateSheet();

        // Destroy all textures
        foreach (Transform t in Grid.GetChildList()) {
            UITexture tex = t.GetComponent<UITexture>();
            if (tex != null && tex.mainTexture != null) {
                DestroyImmediate(tex.mainTexture);
			}
        }
    } // DeactivateSheet()

    public override void ActivateSheet() {
        base.ActivateSheet();
    } // ActivateSheet()

    public override void OnFadeInCompleted() {
        base.OnFadeInCompleted();

        if (_files.Count == 0) {
            _manager.Notification.Add("No images in gallery", true);
        }
    }

    public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
        base.Initialize(mgr, api, local, gd);

        try {
            string[] files = UnifiedIO.Directory.EnumerateFiles("");

            foreach (string s in files) {
                // Keeps names that contain "PTS" and have ".jpg" after the first character.
                if (s.IndexOf("PTS") >= 0 && s.IndexOf(".jpg") > 0) {
                    _files.Add(s);
				}
			}

            // Reads the number between the last underscore and the 4-character extension. For
            // "PTS_12.jpg", idx is 3, so the substring starts at 4 with length 10 - 3 - 5 = 2,
            // giving "12". f2 - f1 orders the numbers from high to low.
            _files.Sort((s1, s2) => {
				int idx = s1.LastIndexOf("_");
                int f1 = Int32.Parse(s1.Substring(idx + 1, s1.Length - idx - 5));
                idx = s2.LastIndexOf("_");
				int f2 = Int32.Parse(s2.Substring(idx + 1, s2.Length - idx - 5));

				return f2 - f1;
            });
        } catch (Exception) {
        }
        CoC.onFinished += OnCenterOnObject;
        Wrap.onInitializeItem += OnInitializeItem;
    }

    private void OnCenterOnObject() {
        _loadTime = Time.time + 0.25f;
    }

    /// <summary>
    /// Maps the wrap list's unbounded index onto the file list. Since C# % keeps the sign, a count
    /// of 5 and realIndex -1 give -1, corrected to 5 + (-1) = 4.
    /// </summary>
    private int RealIndexToImageIndex(int realIndex) {
        int i = realIndex % _files.Count;
        if (i < 0) {
            i = _files.Count + realIndex % _files.Count;
        }
        return i;
    }

    void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
        WidgetHelper h = go.GetComponent<WidgetHelper>();
        GameObject gg = h.Objects[0];
        UITexture tex = go.GetComponent<UITexture>();

        // With no photos, the item's loading indicator and second object are hidden and no texture
        // is shown. This also keeps the modulo above from dividing by zero.
        if (_files.Count == 0) {
            gg.SetActive(false);
            h.Objects[1].SetActive(false);
            tex.mainTexture = null;
            return;
        }

        h.Objects[1].SetActive(true);

		int imageidx = RealIndexToImageIndex(realIndex);
        
        (h.Widgets[0] as UILabel).text = (imageidx + 1).ToString() + " / " + _files.Count.ToString();
        // The item's Tag records which file it shows, for OnDeletePhoto.
        go.GetComponent<Tag>().IntValue = imageidx;
        PhotoData data = new PhotoData();
        data.ui_tex = tex;
        
        // Destroy existing texture
        if (data.ui_tex.mainTexture != null) {
            DestroyImmediate(data.ui_tex.mainTexture);
		}
        
        data.ui_tex.mainTexture = null;
        data.imageidx = imageidx;
        data.loading = gg;
        
        gg.SetActive(true);
        _loadQueue.Enqueue(data);
        // New items pause loading until centering finishes and OnCenterOnObject sets a new time.
        _loadTime = 0.0f;
    } // OnInitializeItem()

    public void OnDeletePhoto() {
        // The delete button's parent Tag gives the file index shown by that item.
        Tag t = NGUITools.FindInParents<Tag>(UIButton.current.transform);

        UnifiedIO.File.Delete(_files[t.IntValue]);
        _files.RemoveAt(t.IntValue);
        // Queued loads hold indexes from before the removal, so they are dropped, and the redraw
        // queues new ones.
        _loadQueue.Clear();
        Wrap.RedrawAll();

        // The redraw zeroes _loadTime through OnInitializeItem, so a new time is set here to
        // restart loading.
        _loadTime = Time.time + 0.1f;
    }
}
