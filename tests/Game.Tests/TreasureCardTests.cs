using Assets.SimpleLocalization.Scripts;
using GameTests.Support;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    public class TreasureCardTests : EngineTest
    {
        private static GameObject TreasurePrefab(string title, long id)
        {
            var go = EngineLoop.CreatePrefab(title, typeof(GlobalAssetId), typeof(TreasureCard));
            go.GetComponent<GlobalAssetId>().Id = new AssetId(id);
            go.GetComponent<TreasureCard>().Title = title;
            go.GetComponent<TreasureCard>().Icon = new Sprite();
            return go;
        }

        /// <summary>The camp's backpack screen: a faded root with seven card slots, the empty text and the page buttons.</summary>
        private static UIBackpackScreen Backpack()
        {
            var go = new GameObject("UIBackpackScreen");
            go.SetActive(false);
            var screen = go.AddComponent<UIBackpackScreen>();
            screen.Root = CampWiring.Child(go.transform, "Root");
            screen.Root.AddComponent<UIScreenFader>();
            screen.Root_TreasureCards = CampWiring.Child(screen.Root.transform, "Cards").transform;
            for (int i = 0; i < 7; i++)
            {
                var slot = CampWiring.Child(screen.Root_TreasureCards, "Card" + i);
                var card = CampWiring.Add<UICard>(slot);
                CampWiring.Add(card.CardName.gameObject, typeof(LocalizeTextTMP));
            }
            screen.EmptyText = CampWiring.Child(screen.Root.transform, "Empty");
            screen.Button_Next = CampWiring.Child(screen.Root.transform, "Next");
            screen.Button_Previous = CampWiring.Child(screen.Root.transform, "Previous");
            screen.Button_ShowBackpack = CampWiring.Child(go.transform, "ShowBackpack");
            go.SetActive(true);
            return screen;
        }

        [Fact]
        public void BackpackShowsTheProfilesTreasureCardsByPage()
        {
            var profile = CampTests.BootCamp();
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            var coin = TreasurePrefab("Treasure.Coin", 133873257925959224);
            var xp = TreasurePrefab("Treasure.XP", 133873257925856747);
            PrefabLibrary.Instance.TreasureCards = new[] { coin, xp };
            Pouch.Instance.SecondaryCam.targetTexture = new RenderTexture(256, 256, 0);
            var backpack = Backpack();
            EngineLoop.RunFrames(2);

            backpack.Show();
            EngineLoop.RunFrames(60);
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            Assert.True(backpack.EmptyText.activeSelf);
            Assert.False(backpack.Root_TreasureCards.GetChild(0).gameObject.activeSelf);
            backpack.Hide();
            EngineLoop.RunFrames(60);

            for (int i = 0; i < 7; i++)
                profile.ActiveProfile.TreasureCards.Add(i % 2 == 0 ? new AssetId(133873257925959224) : new AssetId(133873257925856747));
            backpack.Show();
            EngineLoop.RunFrames(60);
            Assert.False(backpack.EmptyText.activeSelf);
            var first = backpack.Root_TreasureCards.GetChild(0).GetComponent<UICard>();
            Assert.True(first.gameObject.activeSelf);
            Assert.Same(coin.GetComponent<TreasureCard>().Icon, first.CardFrontSprite.sprite);
            Assert.Same(xp.GetComponent<TreasureCard>().Icon, backpack.Root_TreasureCards.GetChild(1).GetComponent<UICard>().CardFrontSprite.sprite);
            Assert.False(backpack.Root_TreasureCards.GetChild(6).gameObject.activeSelf);
            Assert.True(backpack.Button_Next.activeSelf);
            Assert.False(backpack.Button_Previous.activeSelf);

            backpack.NextPage();
            Assert.True(backpack.Root_TreasureCards.GetChild(6).gameObject.activeSelf);
            Assert.False(backpack.Root_TreasureCards.GetChild(0).gameObject.activeSelf);
            Assert.False(backpack.Button_Next.activeSelf);
            Assert.True(backpack.Button_Previous.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
