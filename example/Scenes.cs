// The scenes of the game as the Unity editor would hold them: the objects, components and links each
// scene needs, with blank placeholder art.
using System.Collections;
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

    public static class Scenes
    {
        public static void Register()
        {
            PlayerLoop.Scenes["Intro"] = Intro;
            PlayerLoop.Scenes["LevelLoader"] = LevelLoader;
            PlayerLoop.Scenes["Menu"] = Menu;
        }

        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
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

            MenuSheetManager sheets = Add<MenuSheetManager>("UI Root");
            menu.SheetManager = sheets;
            sheets.Overlay = Add<UISprite>("Overlay", sheets.transform).gameObject.AddComponent<TweenAlpha>();
            sheets.Overlay.duration = 0.25f;
            sheets.Overlay.to = 0f;
            sheets.Overlay.enabled = false;
            sheets.Overlay.gameObject.SetActive(false);
            sheets.Notification = Add<SSNotification>("Notification", sheets.transform);
            sheets.Notification.gameObject.AddComponent<UISprite>();
            TweenAlpha fade = sheets.Notification.gameObject.AddComponent<TweenAlpha>();
            fade.duration = 0.25f;
            fade.from = 0f;
            fade.enabled = false;
            sheets.Notification._label = Label("Notice", sheets.Notification.transform);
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

        /// <summary>The GameData prefab: one bus and one taxi, each with a level of a few missions.</summary>
        public static GameObject GameData()
        {
            GameObject data = new GameObject("GameData");
            data.SetActive(false);
            data.AddComponent<GameDataProperties>();
            Vehicle(data.transform, "City Bus", 0, GameMode.eBus);
            Vehicle(data.transform, "Taxi", (int)GameVehicle.Type.Taxi_City, GameMode.eTaxi);
            return data;
        }

        static void Vehicle(Transform parent, string name, int id, GameMode mode)
        {
            VehicleProperties vp = Add<VehicleProperties>(name, parent);
            vp.ID = id;
            LevelData ld = ScriptableObject.CreateInstance<LevelData>();
            ld.Name = "City";
            ld.Map = "city";
            ld.Missions = new MissionData[4];
            for (int i = 0; i < ld.Missions.Length; i++)
            {
                ld.Missions[i] = new MissionData { Mode = i == 0 ? GameMode.eFreedrive : mode };
            }
            LevelProperties level = Add<LevelProperties>("City", vp.transform);
            level.LevelData = ld;
            level.MaxMission = 0;
            level.UnlockMission = 3;
            vp.Levels = new[] { level };
            UpgradeProperties seatbelt = Add<UpgradeProperties>("Seatbelt", vp.transform);
            seatbelt.Name = "Seatbelt";
            seatbelt.UnlockCost = 100;
            vp.Upgrades = new[] { seatbelt };
        }
    }
}
