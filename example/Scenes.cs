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

        static void Menu()
        {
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
