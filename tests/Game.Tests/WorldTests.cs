using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class WorldTests
    {
        public WorldTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            UnityEngine.Random.InitState(3);
        }

        /// <summary>From the menu into a mission of the city (level 1) or the winter (level 2), by day or night.</summary>
        static void Play(int level, int mission, int dayTime = 1, bool weather = false, PTSQuality quality = PTSQuality.eHigh, int spawnCell = 0)
        {
            Local.Weather = weather;
            Local.GameQuality = quality;
            Ready(InputMode.eAxis, dayTime);
            foreach (MissionData m in Data.GetVehicle(0).Levels[level].LevelData.Missions) m.SpawnPoint = spawnCell;
            Go(level, mission, "wait 1");
        }

        static string[] Loaded { get { return IWCell.Visible.Select(c => c.GetKey()).OrderBy(k => k).ToArray(); } }
        static PTSInputManager Bus { get { return Object.FindObjectOfType<PTSInputManager>(); } }
        static int Walkers { get { return Object.FindObjectsOfType<IWNPCMovement>().Length; } }

        /// <summary>Along the lanes from the spawn south into 0_-1, round to the west into 1_-1 and north through 1_0 into 1_1.</summary>
        static void FollowTheRingToD()
        {
            DriveTo(-98f, 2f, 25f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 98f, 30f);
            DriveTo(-96f, 106f, 10f);
            DriveTo(60f, 106f, 30f);
        }

        [Fact]
        public void TheMapLoadsWithItsProgressAndTheBusStartsOnALaneOfTheSpawnCell()
        {
            Play(1, 3);
            UILabel loading = GameObject.Find("Loading").GetComponent<UILabel>();
            bool preparing = false;
            for (int i = 0; i < 30 && !IWManager.Instance.IsReady(); i++)
            {
                TestGame.Do("wait 0.03");
                preparing |= loading.text.StartsWith("Preparing...");
            }
            Assert.True(preparing);
            TestGame.Do("wait 2");
            Assert.Equal("", loading.text);
            Assert.Equal("0_0", IWPlayer.Instance.Cell.GetKey());
            Assert.Equal(new Vector3(20f, 0.8f, 2f), Bus.transform.position);
            Assert.Equal(270f, Bus.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void DrivingLoadsTheCellsAheadReleasesThoseBehindAndMergesTheSublevel()
        {
            Play(1, 3);
            TestGame.Do("wait 2");
            Assert.Equal(new[] { "0_0" }, Loaded);
            DriveTo(-60f, 2f, 30f);
            Assert.Equal(new[] { "0_-1", "0_0" }, Loaded);
            FollowTheRingToD();
            Assert.Equal("1_1", IWPlayer.Instance.Cell.GetKey());
            Assert.DoesNotContain("0_-1", Loaded);

            Assert.Equal(3, IWManager.Instance.Cells["1_1"].prefabid);
            Assert.Equal(2, IWManager.Instance.Cells["0_1"].prefabid);
            Assert.False(IWManager.Instance.Cells.ContainsKey("2_0"));
            IWCell d = IWManager.Instance.GetCell(1, 0, 0, 1, IWDirection.IWSouth);
            d.SpawnNeighbours(d.Transf.position + new Vector3(0f, 0f, 50f));
            Assert.Contains("2_0", Loaded);
            Assert.True(IWManager.Instance.Prefabs[IWManager.Instance.Cells["2_0"].prefabid].GetComponent<IWCell>().IsExit(IWDirection.IWEast));
        }

        [Fact]
        public void ARouteStopsAtTheMapsStopsShowsTheTurnsAndEndsAtTheLast()
        {
            Play(1, 1);
            TestGame.Do("wait 2");
            DriveTo(-74f, 2f, 15f);
            Halt();
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
            Assert.True(Bus.GetComponentsInChildren<NPCMovement>().Length > 0);
            Assert.True(GameObject.Find("ArrowRight(Clone)"));
            DriveTo(-98f, 2f, 12f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 74f, 15f);
            Halt();
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
            Assert.True(GameObject.Find("Finish(Clone)"));
            DriveTo(-106f, 100f, 12f);
            DriveTo(-96f, 106f, 10f);
            DriveTo(-50f, 106f, 15f);
            TestGame.Do("wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
        }

        [Fact]
        public void NightLightsTheStreetAndDarkensTheSkyAndWinterSnows()
        {
            Play(1, 3, 2);
            TestGame.Do("wait 3");
            Assert.True(IWClimate.Instance.Night);
            Assert.False(IWClimate.Instance.SunLight.enabled);
            Assert.True(Object.FindObjectOfType<IWStreetLight>().GetComponentInChildren<Light>().enabled);

            Play(1, 3, 1);
            TestGame.Do("wait 3");
            Assert.False(IWClimate.Instance.Night);
            Assert.False(Object.FindObjectOfType<IWStreetLight>().GetComponentInChildren<Light>().enabled);
            Assert.False(IWClimate.Instance.CanRain);

            Play(2, 3, 1);
            TestGame.Do("wait 3");
            Assert.True(IWClimate.Instance.Snow);
        }

        [Fact]
        public void AMissionsCellIdPicksItsSpawnCellAndTheCellsStandOnTheGridAroundIt()
        {
            Play(1, 3, spawnCell: IWCell.SpawnId(1, -1));
            TestGame.Do("wait 2");
            IWCell spawn = IWPlayer.Instance.Cell;
            Assert.Equal("1_-1", spawn.GetKey());
            Assert.Equal(Vector3.zero, spawn.Transf.position);
            IWCell south = IWManager.Instance.GetCell(1, -2, 0, 1, IWDirection.IWNorth);
            Assert.Equal(new Vector3(-108f, 0f, 0f), south.Transf.position);
            IWCell west = IWManager.Instance.GetCell(2, -1, 0, 1, IWDirection.IWEast);
            Assert.Equal(new Vector3(0f, 0f, 108f), west.Transf.position);
        }

        [Fact]
        public void EntriesExitsRoutesAndTurnArrowsGoByDirection()
        {
            Play(1, 3);
            TestGame.Do("wait 2");
            IWCell cell = IWManager.Instance.GetCell(1, 0, 0, 1, IWDirection.IWSouth);
            IWDirection side;
            Assert.True(IWManager.GetCellEntry(cell, cell.TrafficSouthEntries[0], out side));
            Assert.Equal(IWDirection.IWSouth, side);
            Assert.False(IWManager.GetCellEntry(cell, cell.TrafficNorthExits[0], out side));
            Assert.Equal(IWDirection.IWWest, IWManager.GetExitDirection(0, 0, 1, 0));
            Assert.Equal(IWDirection.IWNorth, IWManager.GetExitDirection(0, 0, 0, 1));
            Assert.Equal(IWDirection.IWEast, IWManager.GetOppositeDirection(IWDirection.IWWest));

            IWManager.Instance.BuildRoute(3);
            IWManager.Instance.SetRouteTarget(2);
            Assert.Equal("1_0", IWManager.Instance.RouteTarget.key);
            Assert.Equal(IWDirection.IWSouth, IWManager.Instance.RouteTarget.entry);
            foreach (IWCellData data in IWManager.Instance.Cells.Values) data.destinations = false;
            IWManager.Instance.BuildRoute(3);
            Assert.False(IWManager.Instance.SetRouteTarget(0));

            cell.ShowDirectionArrow(IWDirection.IWSouth, IWDirection.IWNorth);
            Assert.True(GameObject.Find("ArrowStraight(Clone)"));
            cell.HideDirectionArrow();
            cell.ShowDirectionArrow(IWDirection.IWNorth, IWDirection.IWEast);
            TestGame.Do("wait 0.1");
            Assert.True(GameObject.Find("ArrowLeft(Clone)"));
            Assert.False(GameObject.Find("ArrowStraight(Clone)"));
        }

        [Fact]
        public void TheTimeOfDaySetsTheSunAndTheFog()
        {
            Play(1, 3);
            TestGame.Do("wait 2");
            IWClimate.Instance.SetTime(0f);
            Assert.True(IWClimate.Instance.Night);
            Assert.False(IWClimate.Instance.SunLight.enabled);
            Assert.Equal(120f, RenderSettings.fogEndDistance);
            IWClimate.Instance.SetTime(0.5f);
            Assert.Equal(1f, IWClimate.Instance.SunLight.intensity);
            Assert.Equal(260f, RenderSettings.fogEndDistance);
            IWClimate.Instance.SetTime(0.625f);
            Assert.Equal(0.8f, IWClimate.Instance.SunLight.intensity, 2);
        }

        [Fact]
        public void WithWeatherOnRainComesAndGoesOverTime()
        {
            Play(1, 3, 1, true);
            IWClimate.Instance.RainProbability = 1f;
            TestGame.Do("wait 80");
            Assert.True(Bus.GetComponentInChildren<Rain>().OutsideDrops.activeSelf);
            TestGame.Do("wait 110");
            Assert.False(Bus.GetComponentInChildren<Rain>().OutsideDrops.activeSelf);
        }

        [Fact]
        public void WalkersComeWithTheirCellAndGoWithItAndNotOnLowQuality()
        {
            Play(1, 3);
            TestGame.Do("wait 2");
            Assert.InRange(Walkers, 1, 2);
            IWManager.Instance.ReleaseCell(IWPlayer.Instance.Cell);
            Assert.Equal(0, Walkers);
            for (int i = 0; i < 3; i++)
            {
                IWCell cell = IWManager.Instance.GetCell(0, 0, 0, 1, IWDirection.IWSouth);
                TestGame.Do("wait 2");
                Assert.InRange(Walkers, 1, 2);
                IWManager.Instance.ReleaseCell(cell);
            }

            Play(1, 3, 1, false, PTSQuality.eLow);
            TestGame.Do("wait 2");
            Assert.Equal(0, Walkers);
        }
    }
}
