using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class MenuTests
    {
        public MenuTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
        }

        [Fact]
        public void OpensOnWelcomeAndEachButtonGoesToItsSheetAndBack()
        {
            Assert.IsType<WelcomSheet>(Active);
            Assert.Equal("Offline Driver", ((WelcomSheet)Active).ProfileName.text);
            TestGame.Do("press WelcomSheet.OnOptionsButton", "wait 1");
            Assert.IsType<OptionsSheet>(Active);
            TestGame.Do("press OptionsSheet.OnNextButton", "wait 1");
            Assert.IsType<AdvOptionsSheet>(Active);
            TestGame.Do("key Escape", "wait 1");
            Assert.IsType<OptionsSheet>(Active);
            TestGame.Do("key Escape", "wait 1");
            Assert.IsType<WelcomSheet>(Active);
            TestGame.Do("press MenuSheetManager.ActivateSheet Rate", "wait 1");
            Assert.IsType<RateSheet>(Active);
            TestGame.Do("key Escape", "wait 1");
            Assert.IsType<WelcomSheet>(Active);
        }

        [Fact]
        public void OptionsChangeTheProfileAndAreSavedWhenTheSheetCloses()
        {
            TestGame.Do("press WelcomSheet.OnOptionsButton", "wait 1",
                "set OptionsSheet.Music 0.8 OnMusicVolumeChanged",
                "set OptionsSheet.SoundFx 0.1 OnSoundFXVolumeChanged",
                "set OptionsSheet.PlayerInput[1] true OnPlayerInputChanged",
                "set OptionsSheet.Quality[1] true OnGameQualityChanged",
                "set OptionsSheet.Gearbox[2] true OnGearboxChanged");
            Assert.Equal("Manual gearbox", Notice);
            TestGame.Do("set OptionsSheet.Traffic true OnTrafficChanged");
            Assert.Equal("Traffic 'Off'", Notice);
            Assert.Equal(0.8f, GameObject.Find("_GameManager_").GetComponent<AudioSource>().volume);
            Assert.False(PlayerPrefs.HasKey("save"));
            TestGame.Do("key Escape", "wait 1");
            Assert.True(PlayerPrefs.HasKey("save"));
            Assert.Equal(0, QualitySettings.level);

            TestGame.Restart();
            Open();
            Assert.Equal(0.8f, Local.MusicVolume);
            Assert.Equal(0.1f, Local.SoundFxVolume);
            Assert.Equal(InputMode.eButtons, Local.InputMode);
            Assert.Equal(PTSQuality.eLow, Local.GameQuality);
            Assert.Equal(GearboxType.eManual, Local.Gearbox);
            Assert.False(Local.Traffic);
            TestGame.Do("press WelcomSheet.OnOptionsButton", "wait 1");
            Assert.True(((OptionsSheet)Active).Gearbox[2].value);
        }

        [Fact]
        public void AdvancedOptionsSaveTheSensitivityAndOpenThePrivacyPolicy()
        {
            TestGame.Do("press WelcomSheet.OnOptionsButton", "wait 1", "press OptionsSheet.OnNextButton", "wait 1",
                "set AdvOptionsSheet.SteeringSensitivity 0.75 OnSensitivityChanged");
            Assert.Contains("OpenURL: " + PTSGlobals.PRIVACY_URL, TestGame.Log("press AdvOptionsSheet.OnPrivacyPolicyButton"));
            TestGame.Do("key Escape", "wait 1");
            TestGame.Restart();
            Open();
            Assert.Equal(1.5f, Local.SSensitivity);
        }

        [Fact]
        public void RatingGivesItsXpOnceAndOpensTheStorePage()
        {
            string log = TestGame.Log("press MenuSheetManager.ActivateSheet Rate", "wait 1", "press RateSheet.OnNextButton", "wait 1",
                "press MenuSheetManager.ActivateSheet Rate", "wait 1", "press RateSheet.OnNextButton", "wait 1");
            Assert.True(Local.Rated);
            Assert.Equal(200, Local.XP);
            Assert.Contains("OpenURL: market://details?id=com.jallerel.pts", log);
            Assert.IsType<WelcomSheet>(Active);
        }

        [Fact]
        public void DecliningToRateMarksTheProfileRatedWithoutXp()
        {
            TestGame.Do("press MenuSheetManager.ActivateSheet Rate", "wait 1", "press RateSheet.OnPrevButton", "wait 1");
            Assert.True(Local.Rated);
            Assert.Equal(0, Local.XP);
            TestGame.Restart();
            Open();
            Assert.True(Local.Rated);
        }

        [Fact]
        public void BackFromWelcomeExitsTheGame()
        {
            TestGame.Do("key Escape", "wait 1");
            Assert.IsType<ExitGameSheet>(Active);
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void ASheetChangeAskedForDuringAFadeIsRefused()
        {
            MenuSheetManager sheets = Object.FindObjectOfType<MenuSheetManager>();
            TestGame.Do("press WelcomSheet.OnOptionsButton");
            Assert.False(sheets.ActivateSheet(Object.FindObjectOfType<RateSheet>()));
            TestGame.Do("wait 1");
            Assert.IsType<OptionsSheet>(Active);
        }

        [Fact]
        public void OptionsClosedWithoutAChangeAreNotSaved()
        {
            TestGame.Do("press WelcomSheet.OnOptionsButton", "wait 1", "key Escape", "wait 1");
            Assert.IsType<WelcomSheet>(Active);
            Assert.False(PlayerPrefs.HasKey("save"));
        }

        [Fact]
        public void NoticesQueueOrReplaceTheOneOnScreen()
        {
            SSNotification notices = Object.FindObjectOfType<SSNotification>();
            notices.Add("first", true);
            notices.Add("second", true);
            Assert.Equal("first", Notice);
            TestGame.Do("wait 6");
            Assert.Equal("second", Notice);
            notices.Add("third", true);
            notices.Add("now");
            Assert.Equal("now", Notice);
            TestGame.Do("wait 6");
            Assert.False(notices.gameObject.activeSelf);
        }
    }
}
