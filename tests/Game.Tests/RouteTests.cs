using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class RouteTests
    {
        public RouteTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            Random.InitState(7);
        }

        /// <summary>From the menu into this mission of the Training level, with the buttons and the automatic gearbox.</summary>
        static void Play(int mission)
        {
            Ready(InputMode.eButtons);
            Go(0, mission);
        }

        static BusInputManager Bus { get { return Object.FindObjectOfType<BusInputManager>(); } }
        static float Z { get { return Bus.transform.position.z; } }
        static int Aboard { get { return Bus.GetComponentsInChildren<NPCMovement>().Length; } }
        static BusStopTriggerArea StopArea(string name) { return GameObject.Find(name).GetComponent<BusStopTriggerArea>(); }

        /// <summary>Drives on at up to 20 km/h and brakes gently to stand still with the bus's centre near z.</summary>
        static void StopAt(float z)
        {
            while (Z < z - 9f) TestGame.Do(Bus.drivetrain.velo < 5.5f ? "hold Accelerator" : "release Accelerator", "wait 0.1");
            TestGame.Do("release Accelerator");
            while (Bus.drivetrain.velo > 0.05f) TestGame.Do("hold Brake", "wait 0.3", "release Brake", "wait 0.1");
        }

        /// <summary>Opens the doors at a stop, lets everyone settle, closes them and drives off.</summary>
        static void Serve()
        {
            TestGame.Do("click Doors", "wait 20", "click Doors", "wait 1");
        }

        [Fact]
        public void AStopBoardsTheWaitingPassengersScoresAndShowsTheNextStop()
        {
            Play(0);
            Assert.True(StopArea("Stop1").StopEffect.activeSelf);
            int waiting = StopArea("Stop1").Passengers.Count;
            StopAt(62f);
            Serve();
            Assert.InRange(Aboard, 1, waiting);
            Assert.Equal(waiting, Aboard + StopArea("Stop1").Passengers.Count);
            Assert.Equal(2 + 3 * Aboard, Bus.Score);
            Assert.Equal("You can start driving!", Notice);
            Assert.False(StopArea("Stop1").StopEffect.activeSelf);

            StopAt(80f);
            Assert.True(StopArea("Stop2").StopEffect.activeSelf);
        }

        [Fact]
        public void TheStopScoresByDistanceAndRefusesABusTooFarOrMoving()
        {
            Play(0);
            StopAt(49.5f);
            TestGame.Do("click Doors", "wait 1");
            Assert.InRange(Z, 48f, 52f);
            Assert.Equal("You are too far!", Notice);
            Assert.Equal(0, Bus.Score);
            TestGame.Do("click Doors", "hold Accelerator", "wait 0.5", "click Doors", "wait 1", "release Accelerator");
            Assert.Equal(0, Aboard);
            TestGame.Do("click Doors");
            StopAt(62f);
            TestGame.Do("click Doors", "wait 1");
            Assert.Equal(2, Bus.Score - 3 * Aboard);
        }

        [Fact]
        public void ARedLightAndHarshBrakingWithPassengersCostScoreAndTheAccidentReplays()
        {
            Play(0);
            StopAt(62f);
            Serve();
            int score = Bus.Score;
            TestGame.Do("hold Accelerator", "wait 3", "release Accelerator", "hold Brake", "wait 1");
            Assert.Equal("Dangerous situation, passengers harmed!", Notice);
            Assert.True(Bus.Score < score);
            TestGame.Do("release Brake", "wait 2");
            Assert.True(GameObject.Find("Replay"));
            TestGame.Do("click ReplayContinue", "wait 0.5");
            Assert.False(GameObject.Find("Replay"));

            score = Bus.Score;
            TrafficWaypoint crossing = GameObject.Find("Crossing").GetComponent<TrafficWaypoint>();
            while (!crossing.Stop) TestGame.Do("wait 0.5");
            while (Z < 112f) TestGame.Do(Bus.drivetrain.velo < 5f ? "hold Accelerator" : "release Accelerator", "wait 0.1");
            Assert.Equal(score - 1, Bus.Score);
            Assert.Equal("You have to stop at a red traffic light!", Notice);
        }

        [Fact]
        public void TheRouteEndCompletesTheMissionAndQuittingEarlyDoesNot()
        {
            // a new player's first mission
            Ready(InputMode.eButtons, open: false);
            Go(0, 0);
            StopAt(62f);
            Serve();
            int aboard = Aboard;
            StopAt(142f);
            Serve();
            while (!Local.ActiveMission.Success && Z < 230f) TestGame.Do(Bus.drivetrain.velo < 5.5f ? "hold Accelerator" : "release Accelerator", "wait 0.1");
            int score = Bus.Score;
            TestGame.Do("release Accelerator", "wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
            Stats stats = new Stats(Local.ActiveProfile.Stats[Local.ActiveProfile.Stats.Count - 1] as System.Collections.IDictionary);
            Assert.True(stats.BusPassengers >= aboard);
            Assert.Equal(score, stats.XP);
            Assert.InRange(stats.Distance, 200, 240);
            Assert.Equal(1, Data.GetVehicle(0).Levels[0].MaxMission);

            int count = Local.ActiveProfile.Stats.Count;
            Play(0);
            TestGame.Do("key Escape", "click QuitYes", "wait 4");
            Assert.IsType<WelcomSheet>(Active);
            Assert.False(Local.ActiveMission.Success);
            Assert.Equal(count, Local.ActiveProfile.Stats.Count);
        }

        [Fact]
        public void AFreeDriveHasNoRouteAndEndsOnlyWhenThePlayerQuits()
        {
            Play(1);
            Assert.Empty(Bus.Route);
            foreach (BusStopTriggerArea stop in Object.FindObjectsOfType<BusStopTriggerArea>()) Assert.False(stop.StopEffect.activeSelf);
            while (Z < 230f) TestGame.Do(Bus.drivetrain.velo < 8f ? "hold Accelerator" : "release Accelerator", "wait 0.1");
            TestGame.Do("wait 3");
            Assert.Equal("TrainingTrack", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            TestGame.Do("key Escape", "click QuitYes", "wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
        }

        [Fact]
        public void AStopBoardsNoMoreThanTheRoomLeft()
        {
            Play(0);
            BusStopTriggerArea stop = StopArea("Stop1");
            Assert.True(stop.Passengers.Count > 1);
            Assert.Single(stop.Enter(new List<NPCMovement>(), 1));
            Assert.Empty(stop.Enter(new List<NPCMovement>(), 0));
        }

        [Fact]
        public void AStopPassedAgainRightAfterItselfIsOneRouteStop()
        {
            TrafficWaypoint begin = new GameObject("Begin").AddComponent<TrafficWaypoint>(), stop = new GameObject("BusStop9").AddComponent<TrafficWaypoint>(), loop = new GameObject("Loop").AddComponent<TrafficWaypoint>();
            begin.Destinations = new[] { stop };
            stop.Destinations = new[] { loop };
            loop.Destinations = new[] { stop };
            BusProRoute pro = new GameObject("Route").AddComponent<BusProRoute>();
            pro.Begin = begin;
            pro.MaxDistance = 0f;
            List<RouteData> route = pro.BuildRoute(out TrafficWaypoint start, out TrafficWaypoint finish);
            Assert.Equal(3, route.FindAll(r => r.wp == stop).Count);
            Assert.Single(route, r => r.Stop);
            Assert.Equal(1, pro.StopCount);
        }

        [Fact]
        public void ThePathFinderFollowsTheLanesToTheStop()
        {
            Play(1);
            TrafficWaypoint from = GameObject.Find("BusStop1").GetComponent<TrafficWaypoint>(), to = GameObject.Find("BusStop3").GetComponent<TrafficWaypoint>();
            List<TrafficWaypoint> path = TrafficWaypoint.FindPath(from, to);
            Assert.Same(from, path[0]);
            Assert.Same(to, path[path.Count - 1]);
            for (int i = 1; i < path.Count; i++) Assert.Contains(path[i], path[i - 1].Destinations);
            Assert.Contains(GameObject.Find("BusStop2").GetComponent<TrafficWaypoint>(), path);
            Assert.Null(TrafficWaypoint.FindPath(from, from));
        }

        [Fact]
        public void TheScoreDoublesGainsWithDoubleXpAndNeverGoesBelowZero()
        {
            Play(1);
            Bus.UpdateScore(3);
            Assert.Equal(3, Bus.Score);
            Bus.UpdateScore(-10);
            Assert.Equal(0, Bus.Score);
            Local.Flags = 8;
            Bus.UpdateScore(3);
            Assert.Equal(6, Bus.Score);
        }
    }
}
