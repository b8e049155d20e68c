// The scenes of the game as the Unity editor would hold them: the objects, components and links each
// scene needs, with blank placeholder art.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>Plays the intro animation and sends its end event, as the scene's animation would.</summary>
    public class IntroAnimation : MonoBehaviour
    {
        public float Length = 3f;
        public IntroManager Target;

        IEnumerator Start()
        {
            yield return new WaitForSeconds(Length);
            Target.OnIntroFinished();
        }
    }

    public static partial class Scenes
    {
        /// <summary>The game's server, a stand-in on this machine that the menu's APIManager talks to.</summary>
        public static GameServer.Server Server;

        /// <summary>A new, empty server with its news and two leaderboards of drivers.</summary>
        public static GameServer.Server NewServer()
        {
            GameServer.Server server = new GameServer.Server("YOUR_API_SALT");
            server.News = "Welcome to Public Transport Simulator!\nNew buses every month.";
            foreach (string board in new[] { "/leaderboard/distance", "/leaderboard/playtime" })
            {
                Dictionary<string, long> rows = server.Boards[board] = new Dictionary<string, long>();
                for (int i = 1; i <= 60; i++) rows["Driver " + (char)('A' + i % 26) + i] = 100000 - i * 1500;
            }
            return server;
        }

        public static void Register()
        {
            PlayerLoop.Scenes["Intro"] = Intro;
            PlayerLoop.Scenes["LevelLoader"] = LevelLoader;
            PlayerLoop.Scenes["Menu"] = Menu;
            PlayerLoop.Scenes["TrainingTrack"] = Training;
            PlayerLoop.Scenes["IW_World"] = City;
            PlayerLoop.Scenes["TrafficSubLevel"] = TrafficSubLevel;
            // MapSelection's level: the training ground's roads, their "busstop" waypoints and the crossing
            PlayerLoop.Scenes["BusPro"] = Training;
        }

        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        /// <summary>The notice box: a sprite that fades in with its label.</summary>
        static SSNotification Notification(Transform parent)
        {
            SSNotification n = Add<SSNotification>("Notification", parent);
            n.gameObject.AddComponent<UISprite>();
            TweenAlpha fade = n.gameObject.AddComponent<TweenAlpha>();
            fade.duration = 0.25f;
            fade.from = 0f;
            fade.enabled = false;
            n._label = Label("Notice", n.transform);
            return n;
        }

        static UILabel Label(string name, Transform parent, string text = "")
        {
            UILabel l = Add<UILabel>(name, parent);
            l.text = text;
            return l;
        }

        static void Intro()
        {
            IntroManager intro = Add<IntroManager>("IntroManager");
            UILabel title = Label("Title", intro.transform, "Public Transport Simulator");
            intro.TitleTween = title.gameObject.AddComponent<TweenAlpha>();
            intro.TitleTween.enabled = false;
            intro.TitleTween.from = 0f;
            intro.TitleTween.onFinished.Add(new EventDelegate(intro.OnTitleFinished));
            IntroAnimation anim = intro.gameObject.AddComponent<IntroAnimation>();
            anim.Target = intro;
        }

        static void LevelLoader()
        {
            LevelLoader loader = Add<LevelLoader>("LevelLoader");
            loader.ProgressLabel = Label("Progress", loader.transform);
            loader.Hint = Label("Hint", loader.transform);
            loader.Picture = Add<UISprite>("Picture", loader.transform);
            loader.HintTexts = new[]
            {
                "Hint: open the doors only when the bus stands still.",
                "Hint: passengers pay more when you stop close to the stop.",
                "Hint: indicate before you turn."
            };
        }

        static T Sheet<T>(string name, Transform parent, out Transform content) where T : MenuSheet
        {
            T sheet = Add<T>(name, parent);
            content = new GameObject(name + " content").transform;
            content.SetParent(sheet.transform);
            sheet.Objs = new[] { content.gameObject };
            return sheet;
        }

        static UIToggle[] Toggles(Transform parent, int group, params string[] notices)
        {
            UIToggle[] toggles = new UIToggle[notices.Length];
            for (int i = 0; i < notices.Length; i++)
            {
                toggles[i] = Add<UIToggle>(notices[i], parent);
                toggles[i].group = group;
                Tag tag = toggles[i].gameObject.AddComponent<Tag>();
                tag.IntValue = i;
                tag.StringValue = notices[i];
            }
            return toggles;
        }

        static void Menu()
        {
            MainMenuManager menu = Add<MainMenuManager>("_GameManager_");
            menu.gameObject.AddComponent<AudioSource>();
            menu.GameDataPrefab = GameData();
            menu.API = Add<APIManager>("APIManager");
            menu.API.Offset = Server.Offset;
            menu.API.Server = menu.API.DuxServer = Server.Url;

            MenuSheetManager sheets = Add<MenuSheetManager>("UI Root");
            menu.SheetManager = sheets;
            sheets.Overlay = Add<UISprite>("Overlay", sheets.transform).gameObject.AddComponent<TweenAlpha>();
            sheets.Overlay.duration = 0.25f;
            sheets.Overlay.to = 0f;
            sheets.Overlay.enabled = false;
            sheets.Overlay.gameObject.SetActive(false);
            sheets.Notification = Notification(sheets.transform);
            Transform root = sheets.transform, c;

            WelcomSheet welcome = Sheet<WelcomSheet>("Welcome", root, out c);
            menu.Welcome = welcome;
            welcome.MainMenu = menu;
            welcome.Version = Label("Version", c);
            welcome.ProfileName = Label("ProfileName", c);
            welcome.Characters = new[] { Add<Animator>("Driver", c), Add<Animator>("Passenger", c) };
            welcome.Achievements = new GameObject("Achievements");
            welcome.Achievements.transform.SetParent(c);
            welcome.SkyBox = new Material(null);

            OptionsSheet options = Sheet<OptionsSheet>("Options", root, out c);
            welcome.Options = options;
            options.PrevSheet = welcome;
            Label("Title", c, "Options");
            options.Music = Add<UISlider>("Music", c);
            options.SoundFx = Add<UISlider>("SoundFx", c);
            options.PlayerInput = Toggles(c, 1, "Tilt steering", "Button steering", "Slider steering");
            options.Quality = Toggles(c, 2, "High quality", "Low quality");
            options.Gearbox = Toggles(c, 3, "Automatic gearbox", "Semi-automatic gearbox", "Manual gearbox");
            options.Force512 = Add<UIToggle>("Force512", c);
            options.Traffic = Add<UIToggle>("TrafficOff", c);
            options.Development = new GameObject("Development");
            options.Development.transform.SetParent(c);

            AdvOptionsSheet advanced = Sheet<AdvOptionsSheet>("AdvancedOptions", root, out c);
            options.NextSheet = advanced;
            advanced.PrevSheet = options;
            Label("Title", c, "Advanced options");
            advanced.SteeringSensitivity = Add<UISlider>("SteeringSensitivity", c);
            advanced.SensitivityLbl = Label("Sensitivity", c);
            advanced.Difficulty = Add<UISlider>("Difficulty", c);
            advanced.DifficultyLbl = Label("DifficultyLbl", c);

            RateSheet rate = Sheet<RateSheet>("Rate", root, out c);
            rate.NextSheet = rate.PrevSheet = welcome;
            Label("Title", c, "Enjoying the game? Rate it!");

            ExitGameSheet exit = Sheet<ExitGameSheet>("Exit", root, out c);
            welcome.PrevSheet = exit;
            Label("Title", c, "Goodbye!");

            CookiesSheet cookies = Sheet<CookiesSheet>("Cookies", root, out c);
            cookies.NextSheet = cookies.PrevSheet = welcome;
            Label("Title", c, "This game uses cookies for its ads.");

            MapSelectionSheet maps = Sheet<MapSelectionSheet>("MapSelection", root, out c);
            maps.PrevSheet = welcome;
            maps.XPValue = Label("XP", c);

            LoadLevelSheet load = Sheet<LoadLevelSheet>("LoadLevel", root, out c);
            Label("Title", c, "Loading...");

            GearboxSheet gearbox = Sheet<GearboxSheet>("Gearbox", root, out c);
            gearbox.NextSheet = load;
            gearbox.Gearbox = Toggles(c, 5, "Automatic gearbox", "Semi-automatic gearbox", "Manual gearbox");

            SelectInputSheet input = Sheet<SelectInputSheet>("SelectInput", root, out c);
            input.NextSheet = load;
            input.PrevSheet = welcome;
            input.Gearbox = gearbox;
            input.PlayerInput = Toggles(c, 4, "Tilt steering", "Button steering", "Slider steering");

            ChangeNameSheet change = Sheet<ChangeNameSheet>("ChangeProfile", root, out c);
            welcome.ChangeProfile = change;
            change.PrevSheet = welcome;
            change.ProfileName = Add<UIInput>("ProfileName", c);
            change.Password = Add<UIInput>("Password", c);
            change.SaveBtn = Add<UIButton>("Save", c);
            change.SelectSave = Sheet<SelectSaveSheet>("SelectSave", root, out c);
            change.SelectSave.NextSheet = change.SelectSave.PrevSheet = welcome;
            welcome.SelectSave = change.SelectSave;

            LeaderboardsSheet boards = Sheet<LeaderboardsSheet>("Leaderboards", root, out c);
            welcome.Leaderboards = boards;
            boards.PrevSheet = welcome;
            boards.LeaderboardMgr = Add<LeaderboardManager>("Leaderboards", c);
            boards.LeaderboardMgr.View = boards.LeaderboardMgr.gameObject.AddComponent<UIScrollView>();
            boards.LeaderboardMgr.CoC = boards.LeaderboardMgr.gameObject.AddComponent<UICenterOnChild>();
            boards.LeaderboardMgr.Leaderboards = new Leaderboard[]
            {
                Board<LeaderboardDistance>("Distance", boards.LeaderboardMgr.transform),
                Board<LeaderboardGameTime>("PlayTime", boards.LeaderboardMgr.transform)
            };

            ShopSheet shop = Sheet<ShopSheet>("Shop", root, out c);
            welcome.Shop = shop;
            shop.ItemName = Label("Price", c);
            shop.CoC = Carousel(c, "Items", 400f);
            foreach (string sku in new[] { "cars", "upgrades", "doublexp", "levels" })
            {
                Tag item = Add<Tag>("com.jallerel.pts." + sku, shop.CoC.transform);
                item.StringValue = "Unlocks " + sku;
                item.FloatValue = 1.99f;
                Add<UIButton>("Buy", item.transform);
            }
            shop.CoC.GetComponent<UIGrid>().Reposition();

            MissionsSheet missions = Sheet<MissionsSheet>("Missions", root, out c);
            missions.PrevSheet = welcome;
            missions.NextSheet = load;
            missions.InputSheet = input;
            missions.Gearbox = gearbox;
            input.PrevSheet = missions;
            gearbox.PrevSheet = missions;
            missions.CoC = Carousel(c, "Levels", 400f);
            missions.NextButton = Add<UIButton>("Go", c);
            missions.LevelName = Label("LevelName", c);
            missions.DayNightBtn = Add<UIButton>("DayNight", c);
            missions.DayNightSprite = missions.DayNightBtn.gameObject.AddComponent<UISprite>();
            missions.WeatherBtn = Add<UIButton>("Weather", c);
            missions.WeatherSprite = missions.WeatherBtn.gameObject.AddComponent<UISprite>();
            missions.BackGroundVehicles = new[] { new GameObject("BusBackground"), new GameObject("TaxiBackground"), new GameObject("OtherBackground") };
            foreach (GameObject bg in missions.BackGroundVehicles) bg.transform.SetParent(c);
            missions.LevelItemPrefab = LevelItem();

            CarSelectionSheet cars = Cars(root, shop, menu.GameDataPrefab);
            welcome.NextSheet = cars;
            cars.PrevSheet = welcome;
            cars.NextSheet = missions;

            AdOfferSheet offer = Sheet<AdOfferSheet>("Offer", root, out c);
            cars.Offer = offer;
            offer.MainMenu = menu;
            menu.Offer = offer;
            offer.VideoBtn = Add<UIButton>("Video", c);
            offer.MoreBtn = Add<UIButton>("MoreOffers", c);
            offer.XPValue = Label("XP", c);
            offer.XP = Progress<VehicleProgress>("Reward", c, true);
            offer.XP.Unlock = Unlocked(c);

            TeaserSheet teaser = Sheet<TeaserSheet>("Teaser", root, out c);
            teaser.Tex = Add<UITexture>("Teaser", c);
            teaser.TeasersTextures = new[] { new Texture2D(512, 256), new Texture2D(512, 256) };
            teaser.TexMaxXP = new[] { 1500, 5000 };
            teaser.CloseLabel = Label("Close", c);

            CompletedSheet completed = Sheet<CompletedSheet>("Completed", root, out c);
            menu.Completed = completed;
            completed.PrevSheet = welcome;
            completed.Teaser = teaser;
            completed.Rate = rate;
            completed.Missions = missions;
            completed.Cars = cars;
            completed.XP = Progress<VehicleProgress>("XP", c, true);
            completed.XP.Unlock = Unlocked(c);
            completed.UpgradeXP = Progress<UpgradeProgress>("UpgradeXP", c, true);
            completed.UpgradeXP.Unlock = completed.XP.Unlock;
            completed.UpgradeXP.VehicleIcon = Add<UISprite>("VehicleIcon", c);
            completed.Passengers = Progress<ProgressScroller>("Passengers", c, false);
            completed.Distance = Progress<ProgressScroller>("Distance", c, false);
            completed.Accidents = Progress<ProgressScroller>("Accidents", c, false);
            completed.BonusButton = Add<UIButton>("Bonus", c).gameObject;
            completed.BonusLabel = Label("BonusXP", completed.BonusButton.transform);

            PhotosSheet photos = Sheet<PhotosSheet>("Photos", root, out c);
            welcome.Photos = photos;
            photos.PrevSheet = welcome;
            photos.CoC = Carousel(c, "Photos", 400f);
            photos.Grid = photos.CoC.GetComponent<UIGrid>();
            photos.Wrap = photos.CoC.gameObject.AddComponent<SSWrapContent>();
            photos.Wrap.itemSize = 400;
            for (int i = 0; i < 3; i++)
            {
                UITexture item = Add<UITexture>("Photo" + (i + 1), photos.CoC.transform);
                item.gameObject.AddComponent<Tag>();
                WidgetHelper h = item.gameObject.AddComponent<WidgetHelper>();
                h.Objects = new[] { Label("Loading", item.transform, "Loading...").gameObject, Add<UIButton>("Delete" + (i + 1), item.transform).gameObject };
                h.Widgets = new UIWidget[] { Label("Number", item.transform) };
            }
            photos.Grid.Reposition();
        }

        /// <summary>A horizontal carousel: a clipped panel whose grid has one item a page.</summary>
        static UICenterOnChild Carousel(Transform parent, string name, float width)
        {
            UIPanel panel = Add<UIPanel>(name + "Panel", parent);
            panel.clipSize = new Vector2(width, 600f);
            panel.gameObject.AddComponent<UIScrollView>();
            UICenterOnChild coc = Add<UICenterOnChild>(name, panel.transform);
            coc.gameObject.AddComponent<UIGrid>().cellWidth = width;
            return coc;
        }

        /// <summary>A level of the Missions sheet: its four mission buttons, one of them chosen.</summary>
        static GameObject LevelItem()
        {
            GameObject level = new GameObject("Level");
            level.SetActive(false);
            GameObject[] buttons = new GameObject[4];
            for (int i = 0; i < buttons.Length; i++)
            {
                MissionHelper m = Add<MissionHelper>("Mission" + (i + 1), level.transform);
                m.Locked = new GameObject("Locked");
                m.Locked.transform.SetParent(m.transform);
                m.NumberLabel = Label("Number", m.transform);
                m.Background = m.gameObject.AddComponent<UISprite>();
                m.gameObject.AddComponent<UIButton>();
                UIToggle t = m.gameObject.AddComponent<UIToggle>();
                t.group = 6;
                t.onChange.Add(new EventDelegate(m.OnChecked));
                buttons[i] = m.gameObject;
            }
            level.AddComponent<WidgetHelper>().Objects = buttons;
            return level;
        }

        /// <summary>The Cars sheet: a carousel of the GameData's vehicles with a preview each, paints,
        /// upgrades and the bus's display texts.</summary>
        static CarSelectionSheet Cars(Transform root, ShopSheet shop, GameObject gameData)
        {
            Transform c;
            CarSelectionSheet cars = Sheet<CarSelectionSheet>("Cars", root, out c);
            cars.Shop = shop;
            cars.Layers = new[] { 8, 9, 10, 11 };
            cars.RenderTexs = new[] { new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16) };
            cars._defaultPaint = new Texture2D(256, 256);
            cars.MenuCarsRoot = new GameObject("MenuCars");
            foreach (VehicleProperties vp in gameData.GetComponentsInChildren<VehicleProperties>(true))
            {
                CarPaintManager cpm = Add<CarPaintManager>(vp.Name, cars.MenuCarsRoot.transform);
                cpm.LockedObject = new GameObject("Padlock");
                cpm.LockedObject.transform.SetParent(cpm.transform);
                cpm.ItemLight = Add<Light>("Light", cpm.transform);
                cpm.ItemCamera = Add<Camera>("Camera", cpm.transform);
                cpm.CarPrefab = CarModel(vp.Name);
            }
            cars.CarItemPrefab = new GameObject("CarItem");
            cars.CarItemPrefab.SetActive(false);
            CarItem ci = cars.CarItemPrefab.AddComponent<CarItem>();
            ci.Tex = cars.CarItemPrefab.AddComponent<UITexture>();
            cars.CarItemPrefab.AddComponent<UIButton>();
            ci.ShopButton = Add<UIButton>("ShopButton", ci.transform);
            ci.TweenShop = ci.ShopButton.gameObject.AddComponent<TweenAlpha>();
            ci.TweenShop.from = 0f;
            ci.TweenShop.enabled = false;
            cars.CoC = Carousel(c, "Vehicles", 400f);
            cars.NextButton = Add<UIButton>("Next", c);
            cars.XPValue = Label("XP", c);
            cars.PaintContainer = Add<UIWidget>("Paints", c);
            cars.UpgradeContainer = Add<UIWidget>("Upgrades", c);
            for (int i = 0; i < 4; i++)
            {
                VehicleUpgradeHelper vuh = Add<VehicleUpgradeHelper>("Upgrade" + (i + 1), cars.UpgradeContainer.transform);
                vuh.Face = Add<UISprite>("Face", vuh.transform);
                vuh.Locked = new GameObject("Padlock");
                vuh.Locked.transform.SetParent(vuh.transform);
                vuh.gameObject.AddComponent<UIButton>();
                vuh.gameObject.AddComponent<UIToggle>().onChange.Add(new EventDelegate(vuh.OnUpgradeChanged));
            }
            for (int i = 0; i < 2; i++)
            {
                PaintHelper ph = Add<PaintHelper>("Paint" + (i + 1), cars.PaintContainer.transform);
                ph.Background = ph.gameObject.AddComponent<UISprite>();
                ph.Face = Add<UISprite>("Padlock", ph.transform);
                ph.gameObject.AddComponent<UIButton>();
                UIToggle t = ph.gameObject.AddComponent<UIToggle>();
                t.group = 7;
                t.onChange.Add(new EventDelegate(ph.OnPaintSelected));
            }
            cars.EditDisplayBtn = Add<UIButton>("EditDisplay", c);
            cars.LCDInput = new GameObject("DisplayTexts");
            cars.LCDInput.transform.SetParent(c);
            cars.LongLCD = Add<PTSInput>("RouteName", cars.LCDInput.transform);
            cars.ShortLCD = Add<PTSInput>("RouteNumber", cars.LCDInput.transform);
            cars.LCDInput.SetActive(false);
            return cars;
        }

        /// <summary>A vehicle's menu model: a painted body and the route name and number displays.</summary>
        static GameObject CarModel(string name)
        {
            GameObject car = new GameObject(name + " model");
            car.SetActive(false);
            Add<Renderer>("Body", car.transform).sharedMaterials = new[] { new Material(null), new Material(null), new Material(null), new Material(null), new Material(null) };
            Displays(Add<LCDHelper>("Displays", car.transform));
            return car;
        }

        /// <summary>A bus's route name and number displays.</summary>
        static void Displays(LCDHelper lcd)
        {
            lcd.Long = new[] { Add<LCDText>("RouteName", lcd.transform) };
            lcd.Short = new[] { Add<LCDText>("RouteNumber", lcd.transform) };
            foreach (LCDText t in lcd.GetComponentsInChildren<LCDText>(true))
            {
                t.gameObject.AddComponent<TMPro.TMP_Text>();
                t.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(12f, 0f);
            }
        }

        static T Progress<T>(string name, Transform parent, bool bar) where T : ProgressScroller
        {
            UILabel value = Label(name, parent);
            value.gameObject.AddComponent<TweenScale>().enabled = false;
            T p = value.gameObject.AddComponent<T>();
            if (bar) p.Progress = Add<UISlider>(name + "Bar", parent);
            return p;
        }

        static FadeAndMove Unlocked(Transform parent)
        {
            FadeAndMove f = Add<FadeAndMove>("Unlocked", parent);
            f.gameObject.AddComponent<UISprite>();
            f.gameObject.AddComponent<TweenAlpha>().enabled = false;
            f.gameObject.AddComponent<TweenPosition>().enabled = false;
            return f;
        }

        static Leaderboard Board<T>(string name, Transform parent) where T : Leaderboard
        {
            T board = Add<T>(name, parent);
            board.URL = "/leaderboard/" + name.ToLowerInvariant();
            board.Loading = Label("Loading", board.transform, "Loading...").gameObject;
            board.ShowMe = Label("ShowMe", board.transform, "Show Me");
            UIPanel panel = Add<UIPanel>("Panel", board.transform);
            panel.gameObject.AddComponent<UIScrollView>().movement = UIScrollView.Movement.Vertical;
            board.Wrap = Add<SSWrapTable>("Rows", panel.transform);
            for (int i = 0; i < 8; i++)
            {
                Transform row = new GameObject("Row" + i).transform;
                row.SetParent(board.Wrap.transform);
                row.localPosition = new Vector3(0f, -i * 100f, 0f);
                Label("Name", row);
                Label("Value", row);
            }
            return board;
        }

        /// <summary>The GameData prefab: two buses (the second locked until 1500 XP) and a taxi, each with
        /// two paints, four upgrades and levels of four missions: for the buses Training (a route, a free drive,
        /// another route and a race on "TrainingTrack"), then the City ("IW_World": two routes, or for the taxi two
        /// shifts, a race and a free drive), opened by three Training missions and the taxi's first level, then the
        /// Winter (the city in snow), opened by three City missions.</summary>
        public static GameObject GameData()
        {
            GameObject data = new GameObject("GameData");
            data.SetActive(false);
            data.AddComponent<GameDataProperties>();
            Vehicle(data.transform, "City Bus", 0, 0, GameMode.eBus);
            Vehicle(data.transform, "Taxi", (int)GameVehicle.Type.Taxi_City, 0, GameMode.eTaxi);
            Vehicle(data.transform, "Articulated Bus", (int)GameVehicle.Type.Articulated, 1500, GameMode.eBus);
            return data;
        }

        static void Vehicle(Transform parent, string name, int id, int cost, GameMode mode)
        {
            VehicleProperties vp = Add<VehicleProperties>(name, parent);
            vp.ID = id;
            vp.Name = name;
            vp.SpriteName = name.Replace(" ", "");
            vp.UnlockCost = cost;
            LevelProperties winter = Level(vp, "Winter", 4, mode, mode, GameMode.eRace, GameMode.eFreedrive);
            LevelProperties city = Level(vp, "City", 0, mode, mode, GameMode.eRace, GameMode.eFreedrive);
            city.UnlockMission = 3;
            city.UnlockLevel = winter;
            vp.Levels = new[] { city, winter };
            if (mode == GameMode.eBus)
            {
                // the buses start on the training ground; the taxi, whose clients only the streamed city has, in the City
                LevelProperties training = Level(vp, "Training", 2, mode, GameMode.eFreedrive, mode, GameMode.eRace);
                training.UnlockMission = 3;
                training.UnlockLevel = city;
                vp.Levels = new[] { training, city, winter };
            }
            vp.Levels[0].MaxMission = 0;
            vp.Paints = new[] { Paint(vp, "White", 0), Paint(vp, "Red", 200) };
            vp.Upgrades = new[] { Upgrade(vp, "Air conditioning", 300), Upgrade(vp, "Seatbelt", 100), Upgrade(vp, "Brakes", 600), Upgrade(vp, "Engine", 900) };
            vp.Prefab = VehiclePrefab(vp);
        }

        static LevelProperties Level(VehicleProperties vp, string name, int id, params GameMode[] modes)
        {
            LevelData ld = ScriptableObject.CreateInstance<LevelData>();
            ld.Name = name;
            ld.LevelID = id;
            // the city's map (src/Resources/city.json) serves the winter too
            ld.Map = id == 2 ? "training.json" : "city.json";
            ld.Missions = new MissionData[4];
            for (int i = 0; i < ld.Missions.Length; i++)
            {
                ld.Missions[i] = new MissionData { Mode = modes[i], MaxStops = i + 1 };
            }
            if (id == 2)
            {
                // the Training level's first mission drives its manual route
                ld.Missions[0].SpawnPoint = 0;
                ld.Missions[0].MaxStops = -1;
            }
            else
            {
                // the city's missions start in its cell 0_0 (IWCell.SpawnId(0, 0))
                foreach (MissionData m in ld.Missions) m.SpawnPoint = 0;
            }
            // the winter's second mission is the player's own route (the route maker)
            if (id == 4) ld.Missions[1].Custom = true;
            LevelProperties level = Add<LevelProperties>(name, vp.transform);
            level.LevelData = ld;
            return level;
        }

        static PaintProperties Paint(VehicleProperties vp, string name, int cost)
        {
            PaintProperties p = Add<PaintProperties>(name, vp.transform);
            p.Name = name;
            p.SpriteName = name;
            p.UnlockCost = cost;
            p.Asset = vp.SpriteName + name;
            p.Mat = new Material(null);
            p.PaintData = new[] { new CustomPaintData { MaterialSlot = 0, RendererObject = "Body" } };
            return p;
        }

        static UpgradeProperties Upgrade(VehicleProperties vp, string name, int cost)
        {
            UpgradeProperties u = Add<UpgradeProperties>(name, vp.transform);
            u.Name = name;
            u.SpriteName = name;
            u.UnlockCost = cost;
            return u;
        }
    }
}
