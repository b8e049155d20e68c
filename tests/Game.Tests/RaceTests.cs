using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class RaceTests
    {
        public RaceTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            UnityEngine.Random.InitState(5);
        }

        /// <summary>From the menu into a mission of Training (level 0) or the City (level 1), with the sliders.</summary>
        static void Play(int level, int mission)
        {
            Ready();
            Go(level, mission);
        }

        static PTSInputManager Bus { get { return Object.FindObjectOfType<PTSInputManager>(); } }

        [Fact]
        public void PassingTheCheckpointsInTimeFinishesTheRaceWithItsScore()
        {
            Play(0, 3);
            // the crossing's lights stay green: the race's own score only
            Object.FindObjectOfType<TrafficManager>().gameObject.SetActive(false);
            GameObject.Find("Crossing").GetComponent<TrafficWaypoint>().Stop = false;
            Assert.True(GameObject.Find("Checkpoint1"));
            Assert.False(GameObject.Find("Checkpoint2"));
            DriveTo(0f, 62f, 40f);
            Assert.True(GameObject.Find("Checkpoint2"));
            DriveTo(0f, 210f, 40f);
            TestGame.Do("wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
            Assert.Equal(1, AchievementManager.Instance.GetIntProgress("race_missions"));
            Assert.Equal(0, AchievementManager.Instance.GetIntProgress("bus_missions"));
            int xp = new Stats(Local.ActiveProfile.Stats[Local.ActiveProfile.Stats.Count - 1] as System.Collections.IDictionary).XP;
            Assert.True(xp > 5 && (xp - 5) % 2 == 0);
        }

        [Fact]
        public void MissingTheTimeLimitFailsTheRace()
        {
            Play(0, 3);
            DriveTo(0f, 210f, 12f);
            TestGame.Do("wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.False(Local.ActiveMission.Success);
        }

        [Fact]
        public void TheCitysRaceLoadsItsCheckpointsShowsTheWayAndFinishes()
        {
            Play(1, 2);
            IWCheckpoint start = Object.FindObjectOfType<IWCheckpoint>();
            Assert.Equal(0, start.Order);
            Assert.Equal(30, start.TimeLimit);
            Assert.Equal(new Vector3(-10f, 0.8f, -2f), Bus.transform.position);

            IWCheckpoint next = IWManager.Instance.GetCell(0, 1, 0, 1, IWDirection.IWSouth).GetComponentInChildren<IWCheckpoint>();
            ((IWGameManager)GameManager.Instance()).OnIWRaceCheckpoint(next);
            Assert.Equal(0, Bus.Score);

            DriveTo(70f, -2f, 40f);
            Assert.Equal(1, Bus.Score);
            DriveTo(96f, -2f, 40f);
            Assert.Equal(2, Bus.Score);
            DriveTo(110f, 14f, 15f);
            DriveTo(110f, 40f, 40f);
            Assert.True(GameObject.Find("ArrowLeft(Clone)"));
            DriveTo(110f, 84f, 40f);
            TestGame.Do("wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
        }

        [Fact]
        public void TheDragRaceTimesTheRunFromStandstillToItsSpeed()
        {
            Play(0, 1);
            Dragrace drag = Bus.GetComponent<Dragrace>();
            Assert.Equal(0f, drag.AccelerationTime);
            TestGame.Do("hold Pedal", "set Pedal 1", "wait 12");
            Assert.InRange(drag.AccelerationTime, 3f, 12f);
        }
    }
}
