using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class StoreTests
    {

        public StoreTests()
        {
            TestGame.Fresh();
            Example.Scenes.Server.Dispose();
            Open();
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
