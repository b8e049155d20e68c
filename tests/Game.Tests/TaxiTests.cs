using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class TaxiTests
    {
        public TaxiTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
            UnityEngine.Random.InitState(3);
        }

        /// <summary>From the menu into the taxi's first City mission (one client), as a new player, with the sliders.</summary>
        static TaxiInputManager Shift()
        {
            Local.VehicleID = (int)GameVehicle.Type.Taxi_City;
            Ready(open: false);
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press UICenterOnChild.CenterOn CarItem(Clone)[1]", "press CarSelectionSheet.OnNextButton", "wait 1",
                "set Mission1 true", "press MissionsSheet.OnNextButton", "wait 3");
            return Object.FindObjectOfType<TaxiInputManager>();
        }

        static TaxiStopArea Stand(int x, int y) { return IWManager.Instance.Cells[x + "_" + y].cell.GetComponentInChildren<TaxiStopArea>(); }

        /// <summary>Round the ring to the client's stand in cell 1_-1 and stop beside it.</summary>
        static void ToTheClient()
        {
            DriveTo(-98f, 2f, 30f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 88f, 25f);
            Halt();
        }

        [Fact]
        public void TheClientWavesBoardsWhenTheDoorsOpenBesideThemAndTheDropOffIsShown()
        {
            TaxiInputManager taxi = Shift();
            DriveTo(-98f, 2f, 30f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 60f, 25f);
            TaxiStopArea stand = Stand(1, -1);
            Assert.True(stand.Passenger.GetComponent<NPCMovement>().Wave);
            DriveTo(-106f, 82f, 25f);
            Assert.InRange(Object.FindObjectsOfType<vp_Timer>().Length, 1, 6);
            DriveTo(-106f, 88f, 25f);
            Halt();
            TestGame.Do("click Doors", "wait 8", "click Doors", "wait 1");
            Assert.Equal(1, taxi.GetComponentsInChildren<NPCTaxiMovement>().Length);
            Assert.Equal(11, taxi.Score - 2);
            Assert.Equal("Doors are closed, you can start driving!", Notice);
            Assert.Equal("1_1", IWManager.Instance.RouteTarget.key);
        }

        [Fact]
        public void AtTheDropOffTheClientLeavesAndPaysAndTheShiftEnds()
        {
            TaxiInputManager taxi = Shift();
            ToTheClient();
            TestGame.Do("click Doors", "wait 8", "click Doors", "wait 1");
            int score = taxi.Score;
            DriveTo(-106f, 100f, 12f);
            DriveTo(-96f, 106f, 10f);
            DriveTo(88f, 106f, 30f);
            Halt();
            TestGame.Do("click Doors", "wait 8");
            Assert.Equal(0, taxi.GetComponentsInChildren<NPCTaxiMovement>().Length);
            Assert.True(taxi.Score >= score + 8 + 3);
            TestGame.Do("click Doors", "wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
            Assert.Equal(1, Data.GetVehicle(Local.VehicleID).Levels[0].MaxMission);
        }

        [Fact]
        public void AClientKnockedOutCountsTowardTheShiftsEnd()
        {
            Shift();
            DriveTo(-98f, 2f, 30f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 70f, 25f);
            DriveTo(-101f, 96f, 15f);
            TestGame.Do("wait 3");
            Assert.Equal("Ohh no, you hit pedestian!", Notice);
            TestGame.Do("click ReplayContinue", "wait 4");
            Assert.IsType<CompletedSheet>(Active);
            Assert.True(Local.ActiveMission.Success);
        }

        [Fact]
        public void TheDoorsOpenOnlyStandingBesideTheClient()
        {
            TaxiInputManager taxi = Shift();
            DriveTo(-98f, 2f, 30f);
            DriveTo(-106f, 14f, 10f);
            DriveTo(-106f, 70f, 25f);
            TestGame.Do("click Doors");
            Assert.Equal("You are going too fast!", Notice);
            Halt();
            TestGame.Do("click Doors", "wait 6");
            Assert.Equal("You are too far!", Notice);
            Assert.Equal(0, taxi.GetComponentsInChildren<NPCTaxiMovement>().Length);
        }
    }
}
