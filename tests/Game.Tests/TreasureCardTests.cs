/*
 * Checks that the backpack shows the profile's treasure cards page by page, that a chest's cards
 * show up on the loot screen, and that a victory saves only the cards picked during that quest.
 * TreasurePrefab makes card prefabs, each told apart by its id and its own Sprite instance.
 * Backpack builds the camp screen. Act, SearchChest and PickAndWin play a quest through player
 * commands, and each waits up to 600 frames for the state it needs. The tests set PrefabLibrary's
 * TreasureCards after boot.
 */
using System.Linq;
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
            // Every card gets a new Sprite, so Assert.Same can tell from a slot's sprite which
            // card it shows.
            var go = EngineLoop.CreatePrefab(title, typeof(GlobalAssetId), typeof(TreasureCard));
            go.GetComponent<GlobalAssetId>().Id = new AssetId(id);
            go.GetComponent<TreasureCard>().Title = title;
            go.GetComponent<TreasureCard>().Icon = new Sprite();
            return go;
        }

        /// <summary>The camp's backpack screen: a faded root with seven card slots, the empty text and the page buttons.</summary>
        private static UIBackpackScreen Backpack()
        {
            // The screen stays off until all of its fields are set, and then it wakes with them in
            // place.
            var go = new GameObject("UIBackpackScreen");
            go.SetActive(false);
            var screen = go.AddComponent<UIBackpackScreen>();
            screen.Root = CampWiring.Child(go.transform, "Root");
            screen.Root.AddComponent<UIScreenFader>();
            screen.Root_TreasureCards = CampWiring.Child(screen.Root.transform, "Cards").transform;
            // Seven card slots are made, and each UICard's CardName text gets a LocalizeTextTMP
            // component.
            for (int i = 0; i < 7; i++)
            {
                var slot = CampWiring.Child(screen.Root_TreasureCards, "Card" + i);
                var card = CampWiring.Add<UICard>(slot);
                CampWiring.Add(card.CardName.gameObject, typeof(LocalizeTextTMP));
            }
            screen.EmptyText = CampWiring.Child(screen.Root.transform, "Empty");
            screen.Button_Next = CampWiring.Child(screen.Root.transform, "Next");
            screen.Button_Previous = CampWiring.Child(screen.Root.transform, "Previous");
            // The show-backpack button hangs from the screen object, not from the faded root.
            screen.Button_ShowBackpack = CampWiring.Child(go.transform, "ShowBackpack");
            go.SetActive(true);
            return screen;
        }

        [Fact]
        public void BackpackShowsTheProfilesTreasureCardsByPage()
        {
            // BootCamp returns the profile manager whose ActiveProfile gets the cards; the assert
            // prints the last exception if one was thrown.
            var profile = CampTests.BootCamp();
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            var coin = TreasurePrefab("Treasure.Coin", 133873257925959224);
            var xp = TreasurePrefab("Treasure.XP", 133873257925856747);
            PrefabLibrary.Instance.TreasureCards = new[] { coin, xp };
            Pouch.Instance.SecondaryCam.targetTexture = new RenderTexture(256, 256, 0);
            var backpack = Backpack();
            // Two frames let the new screen start before Show is called.
            EngineLoop.RunFrames(2);

            backpack.Show();
            EngineLoop.RunFrames(60);
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            // With no cards in the profile, the empty text shows and the first slot stays hidden.
            Assert.True(backpack.EmptyText.activeSelf);
            Assert.False(backpack.Root_TreasureCards.GetChild(0).gameObject.activeSelf);
            backpack.Hide();
            EngineLoop.RunFrames(60);

            // Even indices add the coin id and odd indices add the XP id, so seven cards give four
            // coins and three XP, beginning with a coin and then an XP.
            for (int i = 0; i < 7; i++)
                profile.ActiveProfile.TreasureCards.Add(i % 2 == 0 ? new AssetId(133873257925959224) : new AssetId(133873257925856747));
            backpack.Show();
            EngineLoop.RunFrames(60);
            Assert.False(backpack.EmptyText.activeSelf);
            var first = backpack.Root_TreasureCards.GetChild(0).GetComponent<UICard>();
            Assert.True(first.gameObject.activeSelf);
            Assert.Same(coin.GetComponent<TreasureCard>().Icon, first.CardFrontSprite.sprite);
            Assert.Same(xp.GetComponent<TreasureCard>().Icon, backpack.Root_TreasureCards.GetChild(1).GetComponent<UICard>().CardFrontSprite.sprite);
            // With seven cards, the first page leaves slot 6 hidden and shows Next but not
            // Previous.
            Assert.False(backpack.Root_TreasureCards.GetChild(6).gameObject.activeSelf);
            Assert.True(backpack.Button_Next.activeSelf);
            Assert.False(backpack.Button_Previous.activeSelf);

            // No frames run after NextPage, so the checks below depend on the page switch taking
            // effect during the call itself.
            backpack.NextPage();
            Assert.True(backpack.Root_TreasureCards.GetChild(6).gameObject.activeSelf);
            Assert.False(backpack.Root_TreasureCards.GetChild(0).gameObject.activeSelf);
            Assert.False(backpack.Button_Next.activeSelf);
            Assert.True(backpack.Button_Previous.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        /// <summary>A 7x4 room: the heroes start on (1,1), (1,2), (1,3), a search tile on (3,2) beside a chest on (4,2), the exit on (1,4).</summary>
        private static QuestLevel ChestRoom() => new QuestLevel().Room(7, 4)
            .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
            .Put(QuestContainers.SearchTileId, 3, 2).Put(QuestContainers.ChestId, 4, 2).Put(PrefabLibrary.ExitId, 1, 4);

        /// <summary>The player picks the hero on heroCell (InputActions' ChangeActiveCharacter) and gives it the command.</summary>
        private static void Act(Vector2Int heroCell, InputActions.InputCommand command)
        {
            // Fails with "the turn is held" if input does not open within 600 frames.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600), "the turn is held");
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            // The hero is chosen by its grid cell, and the next wait holds until the active turn
            // character stands on heroCell.
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = heroCell });
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter.AsMapObject.GridPosition == heroCell, 600));
            player.CreateCommand(command);
            // Five frames give the command time to start running.
            EngineLoop.RunFrames(5);
        }

        /// <summary>The chest holds the pool's cards; the hero on (1,2) steps onto the search tile, and the loot screen opens.</summary>
        private static UILootCardScreen SearchChest(params GameObject[] pool)
        {
            // The chest on (4,2) gets the pool's TreasureCard components in the given order, so
            // the first pool entry appears in loot slot 0.
            Map.Instance.MapAreaRef.TileAt<Chest>(new Vector2Int(4, 2)).LootPool = pool.Select(p => p.GetComponent<TreasureCard>()).ToArray();
            // The hero on (1,2) moves onto the search tile at (3,2), next to the chest.
            Act(new Vector2Int(1, 2), new InputActions.Move_InputCommand { GridPosition = new Vector2Int(3, 2) });
            Assert.True(EngineLoop.RunUntil(() => UILootCardScreen.Instance.IsVisibleAndInteractive(), 600), "the loot screen does not open");
            return UILootCardScreen.Instance;
        }

        /// <summary>Clicks the card in the slot and the close button, then the three heroes take the exit.</summary>
        private static void PickAndWin(UILootCardScreen screen, int slot)
        {
            // Each loot slot keeps its UICard as its first child, and clicking that card picks it.
            screen.CardsRoot.transform.GetChild(slot).GetChild(0).GetComponent<UICard>().OnClick();
            screen.Close();
            // The heroes on (1,3), (1,1) and then (3,2) use the exit at (1,4): the hero on the
            // search tile uses it from (2,4), and the other two use it from (1,3).
            foreach (var hero in new[] { new Vector2Int(1, 3), new Vector2Int(1, 1), new Vector2Int(3, 2) })
                Act(hero, new InputActions.Interact_InputCommand { TargetSquare = new Vector2Int(1, 4), UseFromPosition = hero.x == 3 ? new Vector2Int(2, 4) : new Vector2Int(1, 3) });
            // One more frame runs after victory before the saved profile is read.
            Assert.True(EngineLoop.RunUntil(() => QuestScene.GameState == "Victory", 600));
            EngineLoop.Frame();
        }

        [Fact]
        public void AChestsCardsShowOnTheLootScreenAndThePickedOneIsKeptOnceAtVictory()
        {
            var coin = TreasurePrefab("Treasure.Coin", 133873257925959224);
            var xp = TreasurePrefab("Treasure.XP", 133873257925856747);
            // The card prefabs are created before the quest boots, and the library is set
            // afterwards.
            Assert.True(QuestContainers.BootQuest(ChestRoom()));
            PrefabLibrary.Instance.TreasureCards = new[] { coin, xp };

            // The pool here has two cards, so slots 0 and 1 show coin and XP, and slot 2 stays
            // hidden.
            var screen = SearchChest(coin, xp);
            var slots = screen.CardsRoot.transform;
            Assert.Same(coin.GetComponent<TreasureCard>().Icon, slots.GetChild(0).GetChild(0).GetComponent<UICard>().CardFrontSprite.sprite);
            Assert.Same(xp.GetComponent<TreasureCard>().Icon, slots.GetChild(1).GetChild(0).GetComponent<UICard>().CardFrontSprite.sprite);
            Assert.False(slots.GetChild(2).gameObject.activeSelf);
            Assert.Contains(screen, Turns.ActiveEvents);
            // Slot 1 is the XP card, so the saved list below holds only the XP id.
            PickAndWin(screen, 1);

            Assert.Equal(new[] { 133873257925856747L }, QuestTests.Saved().TreasureCards.Select(c => c.Id));
            // A new backpack built after victory shows the single saved card in slot 0, with slot
            // 1 empty.
            var backpack = Backpack();
            EngineLoop.RunFrames(2);
            backpack.Show();
            Assert.Same(xp.GetComponent<TreasureCard>().Icon, backpack.Root_TreasureCards.GetChild(0).GetComponent<UICard>().CardFrontSprite.sprite);
            Assert.False(backpack.Root_TreasureCards.GetChild(1).gameObject.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void EachVictoryAddsOnlyTheCardsFoundInThatQuest()
        {
            var coin = TreasurePrefab("Treasure.Coin", 133873257925959224);
            var xp = TreasurePrefab("Treasure.XP", 133873257925856747);
            Assert.True(QuestContainers.BootQuest(ChestRoom()));
            // The first quest picks slot 0, the coin, and then the test moves on to the camp.
            PickAndWin(SearchChest(coin, xp), 0);
            QuestTests.Continue(SceneLoader.HeroCamp);

            // The camp enters the next quest as HeroCamp.DelayEnterGame does.
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.HeroCamp;
            // The second quest loads the same level from the camp, and the next line waits for it
            // to start playing.
            SceneLoader.Instance.LoadGameFromHeroCamp();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.ExceptionCount > 0 || QuestScene.GameState == "Playing", 600));
            // This chest holds only the XP card, so slot 0 is XP.
            PickAndWin(SearchChest(xp), 0);

            // The saved list holds the coin once and then the XP, so the second victory added its
            // own card and did not add the first quest's coin again.
            Assert.Equal(new[] { 133873257925959224L, 133873257925856747L }, QuestTests.Saved().TreasureCards.Select(c => c.Id));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
