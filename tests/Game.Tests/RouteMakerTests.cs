using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class RouteMakerTests
    {
        public RouteMakerTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            UnityEngine.Random.InitState(3);
        }

        /// <summary>From the menu into the Winter's own-route mission, with the sliders and no traffic.</summary>
        static void MakeRoute()
        {
            Local.Traffic = false;
            Ready();
            Go(2, 1);
        }

        /// <summary>Picks the offered cell with that key.</summary>
        static void Pick(int x, int y)
        {
            Tag mark = Object.FindObjectsOfType<Tag>().First(t => t.name == "CellHighlight(Clone)" && t.ObjectValue is CellRouteData c && c.X == x && c.Y == y);
            UIButton.current = mark.GetComponent<UIButton>();
            EventDelegate.Execute(UIButton.current.onClick);
            UIButton.current = null;
            TestGame.Do("wait 0.1");
        }

        static string[] Offered { get { return Object.FindObjectsOfType<Tag>().Where(t => t.name == "CellHighlight(Clone)").Select(t => { var c = (CellRouteData)t.ObjectValue; return c.X + "_" + c.Y; }).OrderBy(k => k).ToArray(); } }
        static string Hint { get { return GameObject.Find("Hint").GetComponent<UILabel>().text; } }

        [Fact]
        public void ANewRouteStartsOnAStraightCellAndGrowsAlongItsExitsCountingStops()
        {
            MakeRoute();
            Assert.Equal(new[] { "0_0" }, Offered);
            Pick(0, 0);
            Assert.Equal(new[] { "0_-1", "0_1" }, Offered);
            Pick(0, -1);
            Assert.Equal(new[] { "1_-1" }, Offered);
            Assert.Equal("1", GameObject.Find("RouteStops").GetComponent<UILabel>().text);
            Assert.False(GameObject.Find("FinishRoute").GetComponent<UIButton>().isEnabled);
            Pick(1, -1);
            Assert.Equal("216m", GameObject.Find("RouteLength").GetComponent<UILabel>().text);
            Assert.False(GameObject.Find("FinishRoute").GetComponent<UIButton>().isEnabled);
            Pick(1, 0);
            Assert.Equal("3", GameObject.Find("RouteStops").GetComponent<UILabel>().text);
            Assert.True(GameObject.Find("FinishRoute").GetComponent<UIButton>().isEnabled);
        }

        [Fact]
        public void ARouteWithoutStopsIsIncompleteAndCannotBePlayed()
        {
            MakeRoute();
            Pick(0, 0);
            Pick(0, 1);
            Pick(1, 1);
            Pick(1, 0);
            Pick(1, -1);
            Pick(0, -1);
            Assert.Equal("Route incomplete - no bus stops!", Hint);
            Assert.False(GameObject.Find("PlayRoute").GetComponent<UIButton>().isEnabled);
        }

        [Fact]
        public void AFinishedRouteIsSavedAndPlayedWithItsStopsToItsEnd()
        {
            MakeRoute();
            Pick(0, 0);
            Pick(0, -1);
            Pick(1, -1);
            Pick(1, 0);
            TestGame.Do("click FinishRoute");
            Assert.Equal("Route finished!", Hint);
            TestGame.Do("click PlayRoute", "wait 3");
            int[] cells = { IWCell.SpawnId(0, 0), IWCell.SpawnId(0, -1), IWCell.SpawnId(1, -1), IWCell.SpawnId(1, 0) };
            Assert.Equal(cells, Data.GetLevelRoute(4).ToArray());
            Assert.Equal(5, IWCell.SpawnId(0, -1));
            Assert.Equal(3094, IWCell.SpawnId(-3, 5));

            // a later start plays the saved route at once
            MakeRoute();
            Assert.Equal(cells, Data.GetLevelRoute(4).ToArray());
            Assert.Equal(new Vector3(20f, 0.8f, 2f), Object.FindObjectOfType<PTSInputManager>().transform.position);
            Assert.Equal("0_-1", IWManager.Instance.RouteTarget.key);

            DriveTo(-74f, 2f, 15f);
            Halt();
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
            DriveTo(-98f, 2f, 12f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 74f, 15f);
            Halt();
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
            DriveTo(-106f, 100f, 12f);
            DriveTo(-96f, 106f, 10f);
            DriveTo(-34f, 106f, 15f);
            Halt();
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
            Assert.True(GameObject.Find("Finish(Clone)"));
            DriveTo(60f, 106f, 15f);
            TestGame.Do("wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
        }
    }
}
