using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StoreTests
    {
        static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
        static string Notice { get { return Object.FindObjectOfType<SSNotification>()._label.text; } }

        public StoreTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            PlayerLoop.Load("Menu");
            PlayerLoop.Run(1f);
        }

        [Fact]
        public void OffersSayNoneIsReadyAndGiveNoXp()
        {
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "press CarSelectionSheet.OnOfferButton", "wait 1");
            AdOfferSheet offers = Object.FindObjectOfType<AdOfferSheet>();
            Assert.False(offers.VideoBtn.isEnabled);
            Assert.False(offers.MoreBtn.isEnabled);
            TestGame.Do("press AdOfferSheet.OnVideo", "press AdOfferSheet.OnWall", "key Escape", "wait 1");
            Assert.Equal("Sorry no more offers, check back soon!", Notice);
            Assert.Equal(0, Local.XP);
        }

        [Fact]
        public void TheShopIsNotReadyWithoutBillingAndGrantsNothing()
        {
            TestGame.Do("press WelcomSheet.OnShopButton", "wait 1", "press ShopSheet.OnBuyButton", "press ShopSheet.OnNextButton");
            Assert.Equal("€?.??", Object.FindObjectOfType<ShopSheet>().ItemName.text);
            Assert.Equal("Shop not ready!", Notice);
            Assert.Equal(0, Local.Flags);
            Assert.Null(Local.GetPurchase());
        }
    }
}
