/*
 * Keeps the single local player's state: settings, XP, flags, the active profile, ad readiness and
 * pending store purchases. Instance() creates it on first use, starting from an offline profile
 * and subscribing to the native ad callbacks. Save builds a dictionary from that state, turns it
 * into JSON, hashes it with MD5 and writes the encrypted text and hash to PlayerPrefs; Load
 * reverses this and rejects data whose hash does not match. Loads from PlayerPrefs and from a
 * server reply both end in LoadFromString, which restores the fields and then pushes XP-derived
 * progress into the achievement manager. The pending-purchase list is locked on every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;

public class LocalPlayer
{
    public float SoundFxVolume = 0.4f;
    public float MusicVolume = 0.4f;
    public bool Traffic = true;
    public float SSensitivity = 1.0f;
    public bool Weather = true;
    /// <summary>
    /// Default text for the LCD, kept when a save has no LCD keys.
    /// </summary>
    public string LCDLong = "JALLEREL PTS 1.32!";
    public string LCDShort = "132";
    public InputMode InputMode = InputMode.eTilt;
    public int VehicleID;
    public int PhotoCount;
    public int Flags;
    public bool Rated;
    public int DriveCam;
    public string SaveGameVersion;
    public PTSQuality GameQuality;
    public int AdConf = 1;
    public GearboxType Gearbox;

    private int _xp;
    /// <summary>
    /// The backing field holds 31 times the value: setting 10 stores 310 and reading returns 10.
    /// Saves write the divided value.
    /// </summary>
    public int XP
    {
        set { _xp = value * 31; }
        get { return _xp / 31; }
    }
    public bool SaveGameLoaded = false;
    public MenuMode MenuMode;
    public MissionData ActiveMission;
    public bool RealGameplay = false;
    public bool Services = false;

    public bool MainAdReady;
    public bool BannerAdReady;

    public bool LoadAdOnLevelLoad;

    internal bool ServiceInitializeCompleted;

    protected Profile _activeProfile;
    protected AdOffers _ado;
    protected List<Product> _purchases = new List<Product>();
    /// <summary>
    /// Per-key ad XP counters, written under "ADXP" in the save and replaced as a whole on load.
    /// </summary>
    protected Dictionary<string, int> _adxp = new Dictionary<string, int>();

    private static LocalPlayer _instance;

    public AdOffers AdOffers
    {
        get { return _ado; }
    }

    /// <summary>
    /// Private, so the only instance comes from Instance(); the player starts with the offline
    /// profile until a save or login replaces it.
    /// </summary>
    private LocalPlayer()
    {
        _activeProfile = CreateNewProfile();
        StaticInterop._onMainAdReady += OnMainAdReady;
        StaticInterop._onBannerAdReady += OnBannerAdReady;
        StaticInterop._onMainAdClosed += OnMainAdClosed;
        _ado = new IronSourceAd();
    }

    public int GetAdXP(string key)
    {
        if (_adxp.ContainsKey(key))
        {
            // Reached only for a key that exists; a missing key returns 0.
            return SSTools.GetDictInt(key, _adxp);
        }
        return 0;
    }

    public void SetAdXP(string key, int value)
    {
        if (_adxp.ContainsKey(key))
        {
            _adxp[key] = value;
        }
        else
        {
            _adxp.Add(key, value);
        }
    }


    /// <summary>
    /// Builds the player lazily on first call and returns the same object after that.
    /// </summary>
    public static LocalPlayer Instance()
    {
        if (_instance == null)
        {
            _instance = new LocalPlayer();
            if (Advertisement.isSupported)
                Debug.Log("UnityAds Supported");
        }
        return _instance;
    }

    public Profile CreateNewProfile()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("name", "Offline Driver");
        // ID 0 marks the offline profile; the leaderboard's Show Me toggle needs an ID above 0.
        dict.Add("id", 0);
        dict.Add("token", string.Empty);
        return new Profile(dict);
    }

    void OnMainAdClosed()
    {
        // The closed ad is destroyed and marked not ready, so LoadMainAd must run again before
        // ShowMainAd will show anything.
        StaticInterop.CallDestroyMainAd();
        MainAdReady = false;
    }

    void OnMainAdReady()
    {
        MainAdReady = true;
    }

    void OnBannerAdReady()
    {
        BannerAdReady = true;
        // A banner is hidden as soon as it loads and appears only through ShowBannerAd(true).
        StaticInterop.CallHideBannerAd();
    }

    public void LoadMainAd()
    {
        StaticInterop.CallLoadMainAd();
    }

    public void LoadBannerAd()
    {
        StaticInterop.CallLoadBannerAd();
    }

    public void DestroyAds()
    {
        StaticInterop.CallDestroyMainAd();
        StaticInterop.CallDestroyBannerAd();
    }

    public void ShowMainAd(bool show = true)
    {
        if (MainAdReady && show)
        {
            StaticInterop.CallShowMainAd();
        }
    }

    public void ShowBannerAd(bool show = true)
    {
        // Both showing and hiding are skipped until a banner has reported ready.
        if (BannerAdReady)
        {
            if (show)
                StaticInterop.CallShowBannerAd();
            else
                StaticInterop.CallHideBannerAd();
        }
    }

    public Profile ActiveProfile
    {
        get { return _activeProfile; }
        set { _activeProfile = value; }
    }

    Dictionary<string, object> PrepareSaveData(GameDataProperties gdp)
    {
        Dictionary<string, object> root = new Dictionary<string, object>();
        root.Add("Version", PTSGlobals.VERSION);
        root.Add("MusicVolume", MusicVolume);
        root.Add("SoundFxVolume", SoundFxVolume);
        root.Add("VehicleID", VehicleID);
        root.Add("PhotoCount", PhotoCount);
        root.Add("InputMode", (int)InputMode);
        root.Add("Gearbox", (int)Gearbox);
        root.Add("Quality", (int)GameQuality);
        root.Add("XP", XP);
        root.Add("Flags", Flags);
        // Booleans are stored as 1 or 0; LoadFromString reads them back by comparing with 1.
        root.Add("Rated", Rated ? 1 : 0);
        root.Add("DriveCam", DriveCam);
        root.Add("Traffic", Traffic ? 1 : 0);

        if (!string.IsNullOrEmpty(LCDLong))
            root.Add("LCDLong", LCDLong);
        if (!string.IsNullOrEmpty(LCDShort))
            root.Add("LCDShort", LCDShort);

        // Keys at their defaults are left out: SSensitivity of 1.0, Weather on, empty LCD text. On
        // load a missing key leaves the current value unchanged.
        if (SSensitivity != 1.0f)
            root.Add("SSensitivity", SSensitivity);
        if (Weather != true)
            root.Add("Weather", 0);

        if (_adxp.Count > 0)
        {
            root.Add("ADXP", _adxp);
        }

        root.Add("Achievements", AchievementManager.Instance.Serialize());
        root.Add("Profile", _activeProfile.Dict);
        root.Add("GameData", gdp.Data);

        return root;
    }

    public void Save(GameDataProperties gdp)
    {

        Dictionary<string, object> root = PrepareSaveData(gdp);

        string config = MiniJSONSS.Json.Serialize(root);
        // The Base64 MD5 of the plain JSON is stored as "serial", and Load compares against it
        // after decrypting.
        byte[] md5 = SSTools.GetMD5(config);
        string serial = SSTools.GetBase64(md5);
        // The key is "SS" plus the profile's unique id, or the device identifier when the profile
        // has none; "uniqueid" is stored so Load can pick the same key.
        if (string.IsNullOrEmpty(ActiveProfile.UniqueId))
            config = SSTools.Encrypt(config, "SS" + SystemInfo.deviceUniqueIdentifier, md5);
        else
            config = SSTools.Encrypt(config, "SS" + ActiveProfile.UniqueId, md5);
        // Nothing is written if encryption returns null, so the previous save stays.
        if (config != null)
        {
            PlayerPrefs.SetString("save", config);
            PlayerPrefs.SetString("serial", serial);
            PlayerPrefs.SetString("uniqueid", ActiveProfile.UniqueId);
            PlayerPrefs.Save();
        }
    }

    public bool Load(GameDataProperties gdp)
    {
        if (!PlayerPrefs.HasKey("save"))
            return false;

        string data = PlayerPrefs.GetString("save");
        string serial = PlayerPrefs.GetString("serial");
        string key = PlayerPrefs.GetString("uniqueid");
        // An empty serial, a failed decryption or a hash mismatch all return false without
        // changing any state.
        if (serial.Length == 0)
            return false;

        if (string.IsNullOrEmpty(key))
            data = SSTools.Decrypt(data, ("SS" + SystemInfo.deviceUniqueIdentifier), SSTools.GetBytes(serial));
        else
            data = SSTools.Decrypt(data, "SS" + key, SSTools.GetBytes(serial));
        if (data == null)
            return false;

        byte[] md5 = SSTools.GetMD5(data);
        string sd = SSTools.GetBase64(md5);

        if (sd != serial)
        {
            return false;
        }

        return LoadFromString(data, gdp);
    }

    public bool LoadServerSave(IDictionary data, GameDataProperties gdp, string offset)
    {
        string s = data["save"] as string;
        if (!string.IsNullOrEmpty(s))
        {
            string sk = data["savekey"] as string;
            string ss = data["ss"] as string;
            // The save text is turned into bytes by SSTools and read back as UTF-8 before hashing
            // and parsing.
            byte[] sb = SSTools.GetBytes(s);
            s = System.Text.Encoding.UTF8.GetString(sb, 0, sb.Length);

            // The check hash is MD5 of offset + "SS" + save + offset, the same form GetSaveSerial
            // builds when its key is "SS".
            string sd = SSTools.GetBase64(SSTools.GetMD5(offset + "SS" + s + offset));

            if (sd == ss)
            {
                // The server's save key is stored only after the hash matches.
                ActiveProfile.SaveKey = sk;
                return LoadFromString(s, gdp);
            }
        }
        return false;
    }

    bool LoadFromString(string data, GameDataProperties gdp)
    {
        Dictionary<string, object> root = MiniJSONSS.Json.Deserialize(data) as Dictionary<string, object>;
        if (root == null)
            return false;
        SaveGameVersion = SSTools.GetDictString("Version", root);
        MusicVolume = SSTools.GetDictFloat("MusicVolume", root);
        SoundFxVolume = SSTools.GetDictFloat("SoundFxVolume", root);
        VehicleID = SSTools.GetDictInt("VehicleID", root);
        PhotoCount = SSTools.GetDictInt("PhotoCount", root);
        InputMode = (InputMode)SSTools.GetDictInt("InputMode", root);
        GameQuality = (PTSQuality)SSTools.GetDictInt("Quality", root);
        // Assigning through the property stores the multiplied value.
        XP = SSTools.GetDictInt("XP", root);
        Flags = SSTools.GetDictInt("Flags", root);
        int b = SSTools.GetDictInt("Rated", root);
        Rated = b == 1 ? true : false;

        if (root.ContainsKey("Traffic"))
        {
            b = SSTools.GetDictInt("Traffic", root);
            Traffic = b == 1 ? true : false;
        }

        // A "Camera" value above 0 takes priority: 2 maps to DriveCam 0 and any other positive
        // value to 1; otherwise "DriveCam" is read.
        int c = SSTools.GetDictInt("Camera", root);
        if (c > 0)
            DriveCam = c == 2 ? 0 : 1;
        else
            DriveCam = SSTools.GetDictInt("DriveCam", root);

        if (root.ContainsKey("Gearbox"))
            Gearbox = (GearboxType)SSTools.GetDictInt("Gearbox", root);
        else
            Gearbox = GearboxType.eNone;

        if (root.ContainsKey("SSensitivity"))
            SSensitivity = SSTools.GetDictFloat("SSensitivity", root);
        if (root.ContainsKey("Weather"))
            Weather = SSTools.GetDictBool("Weather", root);
        if (root.ContainsKey("LCDLong"))
            LCDLong = SSTools.GetDictString("LCDLong", root);
        if (root.ContainsKey("LCDShort"))
            LCDShort = SSTools.GetDictString("LCDShort", root);

        if (root.ContainsKey("ADXP"))
        {

            IDictionary d = root["ADXP"] as IDictionary;
            _adxp.Clear();
            foreach (object item in d.Keys)
            {
                int val = SSTools.GetDictInt(item as string, d);
                _adxp.Add(item as string, val);
            }
        }

        // A positive "TJXP" value is moved into the ad XP table under "TJ", after any "ADXP"
        // entries, so it overwrites an existing "TJ".
        int txp = SSTools.GetDictInt("TJXP", root);
        if (txp > 0)
        {
            SetAdXP("TJ", txp);
        }

        if (root.ContainsKey("Achievements"))
            AchievementManager.Instance.DeSerialize(root["Achievements"] as IDictionary);
        if (root.ContainsKey("Profile"))
            _activeProfile = new Profile(root["Profile"] as IDictionary);
        if (root.ContainsKey("GameData"))
        {
            object gd = root["GameData"];
            gdp.Data = gd;
        }

        AchievementManager.Instance.SetProgress("xp", XP);

        int taxicount = 0;
        int artic = 0;
        int biartic = 0;
        // Counts vehicles with any XP and sums XP over the four articulated variants; articulated
        // XP of 100 and 50 reports 150.
        for (int i = 0; i < gdp.Vehicles.Length; i++)
        {
            if (gdp.Vehicles[i].XP > 0)
                taxicount++;
            if (gdp.Vehicles[i].ID == (int)GameVehicle.Type.Articulated || gdp.Vehicles[i].ID == (int)GameVehicle.Type.ArticulatedGreen
                || gdp.Vehicles[i].ID == (int)GameVehicle.Type.ArticulatedFire || gdp.Vehicles[i].ID == (int)GameVehicle.Type.ArticulatedGhost)
            {
                artic += gdp.Vehicles[i].XP;
            }
            if (gdp.Vehicles[i].ID == (int)GameVehicle.Type.BiArticulated)
            {
                biartic += gdp.Vehicles[i].XP;
            }
            if (gdp.Vehicles[i].ID == (int)GameVehicle.Type.Taxi_City && gdp.Vehicles[i].XP > 0)
                AchievementManager.Instance.SetProgress("oldtaxi_xp", (int)gdp.Vehicles[i].XP);
            if (gdp.Vehicles[i].ID == (int)GameVehicle.Type.Taxi_Gazoon && gdp.Vehicles[i].XP > 0)
                AchievementManager.Instance.SetProgress("gazoon_xp", gdp.Vehicles[i].XP);
            if (gdp.Vehicles[i].ID == (int)GameVehicle.Type.Electric && gdp.Vehicles[i].XP > 0)
                AchievementManager.Instance.SetProgress("electric_xp", gdp.Vehicles[i].XP);
        }

        // "all_vehicles" is set only when every vehicle in gdp has XP above 0.
        if (taxicount == gdp.Vehicles.Length)
            AchievementManager.Instance.SetProgress("all_vehicles", true);
        if (artic > 0)
            AchievementManager.Instance.SetProgress("articulated_xp", artic);
        if (biartic > 0)
            AchievementManager.Instance.SetProgress("biarticulated_xp", biartic);
        return true;
    }

    public string GetSaveForServer(GameDataProperties gdp)
    {
        Dictionary<string, object> root = PrepareSaveData(gdp);
        // Same data as a local save but without the profile, returned as plain JSON with no
        // encryption.
        if (root.ContainsKey("Profile"))
            root.Remove("Profile");
        return MiniJSONSS.Json.Serialize(root);
    }

    /// <summary>
    /// Clears profile identity and progress, resets vehicles, upgrades and levels, then saves at
    /// once; Traffic, Weather, Gearbox, input mode, quality and LCD text keep their values.
    /// </summary>
    public void InitializeProfile(GameDataProperties gdp)
    {
        _activeProfile.ID = 0;
        _activeProfile.UniqueId = string.Empty;
        _activeProfile.SaveKey = null;
        _activeProfile.Token = string.Empty;
        _activeProfile.Saved = false;
        XP = 0;
        Flags = 0;
        VehicleID = 0;
        MusicVolume = 0.4f;
        SoundFxVolume = 0.4f;
        PhotoCount = 0;
        DriveCam = 0;
        foreach (VehicleProperties vp in gdp.Vehicles)
        {
            vp.XP = 0;
            vp.ActiveLevel = 0;
            vp.ActivePaint = 0;
            foreach (UpgradeProperties up in vp.Upgrades)
            {
                up.Active = false;
            }
            foreach (LevelProperties lp in vp.Levels)
            {
                lp.ActiveMission = 0;
                if (lp.LevelID == 0)
                    lp.MaxMission = 0;
                else
                    lp.MaxMission = -1;
            }
        }
        Save(gdp);
    }

    public static string GetSaveSerial(string s, string key, string offset)
    {
        // The key and the save text are placed between two copies of offset before hashing.
        byte[] md5 = SSTools.GetMD5(offset + key + s + offset);
        return SSTools.GetBase64(md5);
    }

    public bool SavePhoto(byte[] data, GameDataProperties gdp)
    {
        try
        {
            // A count of 0 is refilled from the PTS_*.jpg files already in persistent storage, so
            // numbering continues after them; with 3 there the next file is PTS_3.jpg.
            if (PhotoCount == 0)
            {
                var dir = new System.IO.DirectoryInfo(Application.persistentDataPath);
                PhotoCount = dir.GetFiles("PTS_*.jpg", System.IO.SearchOption.TopDirectoryOnly).Length;
            }
            string fn = "/PTS_" + PhotoCount + ".jpg";
            UnifiedIO.File.WriteBytes(fn, data);
            Debug.Log(string.Format("Photo to: {0}", fn));
            PhotoCount++;
            // The new count is saved right away so the next photo gets a new name.
            Save(gdp);
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the oldest pending purchase without removing it, or null when none remain; callers
    /// remove it with RemovePurchase once handled.
    /// </summary>
    public Product GetPurchase()
    {
        Product p = null;
        lock (_purchases)
        {
            if (_purchases.Count > 0)
            {
                p = _purchases[0];
            }
        }
        return p;
    }

    public void RemovePurchase(Product p)
    {
        lock (_purchases)
        {
            _purchases.Remove(p);
        }
    }

    public void AddPurchase(Product p)
    {
        lock (_purchases)
        {
            _purchases.Add(p);
        }
    }

    public bool IsAds()
    {
        // Ads show only when no flag bit is set; any flag turns them off.
        return Flags == 0;
    }

    public bool IsDoubleXP()
    {
        // Double XP is the flag with value 8.
        return (Flags & 8) > 0;
    }
}
