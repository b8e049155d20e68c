using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class TrafficTests
    {
        public TrafficTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            UnityEngine.Random.InitState(3);
        }

        /// <summary>From the menu into a Training mission, with traffic on or off.</summary>
        static void Play(int mission, bool traffic)
        {
            Local.Traffic = traffic;
            Ready();
            Go(0, mission);
        }

        static TrafficLogic[] Cars { get { return Object.FindObjectsOfType<TrafficLogic>(); } }
        static PTSInputManager Bus { get { return Object.FindObjectOfType<PTSInputManager>(); } }

        [Fact]
        public void CarsComeOnTheLanesAheadStopAtARedLightAndGoWhenFar()
        {
            Play(1, true);
            Object.FindObjectOfType<TrafficManager>().gameObject.SetActive(false);
            TrafficWaypoint crossing = GameObject.Find("Crossing").GetComponent<TrafficWaypoint>();
            crossing.Stop = true;
            DriveTo(0f, 20f, 20f);
            Halt();
            TestGame.Do("wait 3");
            Assert.NotEmpty(Cars);
            foreach (TrafficLogic car in Cars)
            {
                Vector3 p = car.transform.position;
                Assert.True(Mathf.Abs(p.x) < 6f || Mathf.Abs(p.x - 100f) < 6f || Mathf.Abs(p.z - 110f) < 6f || Mathf.Abs(p.z - 240f) < 6f || Mathf.Abs(p.z) < 6f);
                Assert.True((p - Bus.transform.position).magnitude > 10f);
            }
            TestGame.Do("wait 10");
            Assert.Contains(Cars, c => c.Next == crossing && c.drivetrain.velo < 0.5f && c.transform.position.z > 95f);

            // on green they drive off, and none is kept further than the cull distance from the bus
            crossing.Stop = false;
            float furthest = 0f;
            for (int i = 0; i < 40; i++)
            {
                TestGame.Do("wait 0.5");
                foreach (TrafficLogic car in Cars) furthest = Mathf.Max(furthest, (car.transform.position - Bus.transform.position).magnitude);
            }
            Assert.InRange(furthest, 120f, TrafficSystem.Instance().RemoveDistance + 10f);
        }

        [Fact]
        public void ACityCarDrivesOnFromItsCellIntoTheNext()
        {
            Local.Traffic = true;
            Ready();
            Go(1, 0);
            DriveTo(-40f, 2f, 20f);
            Halt();
            TrafficSystem.Instance().Suspend();
            TrafficSystem.Instance().Clear();
            // on 0_-1's lane from the west, that turns north into 0_0
            IWCell from = IWManager.Instance.Cells["0_-1"].cell;
            TrafficWaypoint entry = from.TrafficWestEntries[0];
            GameObject car = TrafficSystem.Instance().Vehicles[0];
            car.transform.position = entry.transform.position;
            car.transform.rotation = entry.transform.rotation;
            TrafficLogic logic = car.GetComponent<TrafficLogic>();
            logic.Next = entry;
            logic.Resume();
            car.SetActive(true);
            for (int i = 0; i < 300 && car.activeSelf && logic.Next.GetComponentInParent<IWCell>() == from; i++) TestGame.Do("wait 0.1");
            Assert.True(car.activeSelf);
            IWCell next = IWManager.Instance.Cells["0_0"].cell;
            Assert.Same(next, logic.Next.GetComponentInParent<IWCell>());

            // released, the cell's lanes part from its neighbour's
            IWManager.Instance.ReleaseCell(from);
            Assert.DoesNotContain(from.TrafficNorthEntries[0], next.TrafficSouthExits[0].Destinations);
            Assert.Empty(from.TrafficNorthExits[0].Destinations);
        }

        [Fact]
        public void NoTrafficWhenItIsOffOrInARace()
        {
            Play(1, false);
            TestGame.Do("wait 2");
            Assert.Null(TrafficSystem.Instance());
            Play(3, true);
            TestGame.Do("wait 2");
            Assert.Null(TrafficSystem.Instance());
        }

        [Fact]
        public void TheLightsCycleGreenYellowRed()
        {
            Play(1, false);
            TrafficLight north = GameObject.Find("LightNorth").GetComponent<TrafficLight>();
            TrafficWaypoint crossing = GameObject.Find("Crossing").GetComponent<TrafficWaypoint>();
            var seen = new List<string>();
            for (int i = 0; i < 60; i++)
            {
                string state = north.RedLight.activeSelf ? "red" : north.YellowLight.activeSelf ? "yellow" : north.GreenLight.activeSelf ? "green" : "off";
                if (seen.Count == 0 || seen[seen.Count - 1] != state) seen.Add(state);
                Assert.Equal(state == "red", crossing.Stop);
                TestGame.Do("wait 0.5");
            }
            Assert.Equal(new[] { "green", "yellow", "red", "green" }, seen.Where(x => x != "off").Where((x, k) => k == 0 || x != seen.Where(y => y != "off").ElementAt(k - 1)).Take(4));
        }

        [Fact]
        public void MapSelectionsLevelBuildsARouteOfItsStopsWithinTheMissionsLimits()
        {
            Local.XP = 10;
            Local.Traffic = false;
            Data.GetVehicle(0).Levels[0].MaxMission = 3;
            Local.ActiveMission = Data.GetVehicle(0).Levels[0].LevelData.Missions[2];
            TestGame.Do("press MenuSheetManager.ActivateSheet MapSelection", "wait 1", "press MapSelectionSheet.OnNextButton", "wait 3");
            Assert.Equal("BusPro", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            BusProRoute pro = Object.FindObjectOfType<BusProRoute>();
            Assert.True(pro.StopCount >= 3);
            List<BusRouteData> route = ((BusInputManager)Bus).Route;
            Assert.True(route.Count >= pro.StopCount);
            Assert.True(route.All(r => r.BusStopWaypoint.name.StartsWith("BusStop")));
            Assert.True(route[0].BusStopTrigger.StopEffect.activeSelf);
        }
    }
}
