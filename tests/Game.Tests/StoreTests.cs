using System;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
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

        [Fact]
        public void OfferwallCreditsBecomeXpOnce()
        {
            var credited = (Action<Dictionary<string, object>>)typeof(IronSourceEvents).GetField("onOfferwallAdCreditedEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            credited(new Dictionary<string, object> { { "credits", 30 }, { "totalCredits", 30 } });
            TestGame.Do("wait 1", "wait 1");
            Assert.Equal("+30 XP", Notice);
            Assert.Equal(30, Local.XP);
        }

        /// <summary>A test's own paid store: what it sells carries a receipt it issued.</summary>
        class PaidStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public ProductCollection products { get; } = new ProductCollection();
            public string Receipt = Guid.NewGuid().ToString();

            public PaidStore()
            {
                products.all = new[] { "cars", "upgrades", "doublexp", "levels" }.Select(sku => new Product { definition = { id = "com.jallerel.pts." + sku } }).ToArray();
                products.all[2].metadata.localizedPriceString = "€4.99";
                IAPManager.Instance.Initialize(Local);
                IAPManager.Instance.OnInitialized(this, this);
            }

            public void InitiatePurchase(Product product) { }
            public void InitiatePurchase(string productId)
            {
                Product p = products.WithID(productId);
                p.receipt = Receipt;
                p.availableToPurchase = false;
                IAPManager.Instance.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
            }
            public void ConfirmPendingPurchase(Product product) { }
            public T GetExtension<T>() where T : IStoreExtension { return (T)(IStoreExtension)this; }
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }

        [Fact]
        public void APaidPurchaseSetsItsFlagOnceStopsTheAdsAndDoublesTheXp()
        {
            PaidStore store = new PaidStore();
            CrossPlatformValidator.TestReceipts.Add(store.Receipt);
            TestGame.Do("press WelcomSheet.OnShopButton", "wait 1");
            Assert.Equal("€1.99", Object.FindObjectOfType<ShopSheet>().ItemName.text);
            TestGame.Do("press ShopSheet.OnBuyButton Buy[2]", "wait 1");
            Assert.Equal("Purchase completed!", Notice);
            Assert.Equal(8, Local.Flags);
            Assert.False(Local.IsAds());
            Assert.True(Local.IsDoubleXP());
            TestGame.Do("press ShopSheet.OnBuyButton Buy[2]", "press ShopSheet.OnNextButton", "wait 1");
            Assert.Equal(8, Local.Flags);
            Assert.Null(Local.GetPurchase());

            TestGame.Restart();
            Open();
            Assert.Equal(8, Local.Flags);
        }

        [Fact]
        public void AReceiptTheStoreDidNotIssueGrantsNothing()
        {
            new PaidStore();
            TestGame.Do("press WelcomSheet.OnShopButton", "wait 1", "press ShopSheet.OnBuyButton Buy[0]", "wait 1");
            Assert.Equal(0, Local.Flags);
            Assert.Null(Local.GetPurchase());
        }

        /// <summary>Back from a finished mission with these passengers; the menu opens on its results.</summary>
        static string Finish(int passengers)
        {
            Local.ActiveMission = Data.GetVehicle(0).Levels[0].LevelData.Missions[0];
            Local.ActiveMission.Success = true;
            Stats stats = Local.ActiveProfile.AddStats();
            stats.XP = 10;
            stats.BusPassengers = passengers;
            Local.MenuMode = MenuMode.eCompleted;
            PlayerLoop.Load("Menu");
            return TestGame.Log("wait 6", "key Escape", "wait 1");
        }

        [Fact]
        public void InterstitialsAreAskedForOnlyWhileTheProfileHasAds()
        {
            Assert.Contains("Ads: interstitial asked for", Finish(1));
            Local.Flags = 8;
            Assert.DoesNotContain("asked for", Finish(1));
        }

        [Fact]
        public void AchievementsTakeTheReportedProgressKeepItInTheSaveAndUnlockOnce()
        {
            Local.XP = 200;
            Data.GetVehicle(0).XP = 250;
            Local.Save(Data);
            TestGame.Restart();
            Open();
            TestGame.Do("press WelcomSheet.OnNextButton", "wait 1", "set Paint2 true", "press CarSelectionSheet.OnEditVehicleDisplays",
                "set CarSelectionSheet.LongLCD \"Line 5\" OnEditDisplayCompleted", "key Escape", "wait 1");
            Finish(12);
            Assert.True(new Achievement_NewColors().Unlocked);
            Assert.True(new Achievement_Shakespeare().Unlocked);
            Assert.True(new Achievement_FirstPassenger().Unlocked);

            TestGame.Restart();
            Open();
            Assert.Equal(12, AchievementManager.Instance.GetIntProgress("bus_passengers"));
            Assert.True(new Achievement_NewColors().Unlocked);
            Assert.False(new Achievement_CoupleOfPassengers().Unlocked);
            Finish(40);
            Assert.True(new Achievement_CoupleOfPassengers().Unlocked);
            Assert.False(new Achievement_MorePassengers().Unlocked);
            Assert.Single(((IList)AchievementManager.Instance.Serialize()["unlocked"]).Cast<string>(), "ACHIEVEMENT_ID_01".Equals);
            List<object> unlocks = new List<object>();
            AchievementManager.Instance.UnlockCallback = unlocks.Add;
            Finish(1);
            AchievementManager.Instance.UnlockCallback = null;
            Assert.Empty(unlocks);
        }
    }
}
