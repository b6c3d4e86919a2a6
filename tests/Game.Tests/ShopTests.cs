/*
 * Drives the hero camp's blacksmith and character screens through clicks and frames, then checks
 * the live profile and the one saved to disk. BootCamp, Click, Run and NoExceptions come from
 * CampTests through the static import. WinQuests fakes won quests so the blacksmith opens. Pick
 * clicks a card found by Card and dismisses the unlock screen if one appears. Saved reads the
 * profile file back from disk.
 */
using System.Linq;
using GameTests.Support;
using UnityEngine;
using Xunit;
using static GameTests.CampTests;

namespace GameTests
{
    public class ShopTests : EngineTest
    {
        /// <summary>
        /// The first two entries of CampScene.EquipmentIds.
        /// </summary>
        private static readonly AssetId Helmet = CampScene.EquipmentIds[0];
        private static readonly AssetId Boots = CampScene.EquipmentIds[1];

        private static void WinQuests(PlayerProfile.ProfileData profile, int count)
        {
            // Each entry gets its own id from 500 upward and one completed attempt.
            for (int i = 0; i < count; i++)
                profile.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 1, Asset_Id = new AssetId(500 + i) });
        }

        private static UICardContainer Card(UIHerocampShopHandler shop, AssetId id)
        {
            // Scans the shop's card children for a matching stored id and returns null when none
            // matches; Pick would then fail at card.Card.
            for (int i = 0; i < shop.Root_Cards.childCount; i++)
            {
                var card = shop.Root_Cards.GetChild(i).GetComponent<UICardContainer>();
                if (card.StoredCardId == id)
                    return card;
            }
            return null;
        }

        private static void Pick(UIHerocampShopHandler shop, AssetId id)
        {
            var card = Card(shop, id);
            // The card's click handler receives the card itself.
            card.Card.OnClicked(card.Card);
            Run(60);
            // Closing the unlock screen returns to the shop, so the next step starts from the same
            // screen.
            if (UIUnlockCardScreen.Instance.IsVisible())
            {
                UIUnlockCardScreen.Instance.Hide();
                Run(60);
            }
        }

        private static PlayerProfile.ProfileData Saved() =>
            (PlayerProfile.ProfileData)AbstractStorage.Load(System.IO.File.ReadAllBytes(PlayerProfile.GetDirectoryForProfiles("Profile0")));

        [Fact]
        public void BlacksmithSellsEquipsAndMovesAnItem()
        {
            // The profile starts with 6 coins.
            var player = BootCamp(p => p.CollectedCoins = 6);
            var profile = player.ActiveProfile;
            var blacksmith = GameObject.Find("BlacksmithTrigger").transform.position;

            // Before four won quests the blacksmith stays shut and says how many are missing.
            Click(blacksmith);
            Assert.False(UIBlacksmithScreen.Instance.IsVisible());
            // With no won quests the message reports 4 missing.
            Assert.Equal("Come back after 4 more quests.", MessageSystem.Instance.PendingCharacterMessages.Last().Message);

            WinQuests(profile, 4);
            Click(blacksmith);
            var shop = UIBlacksmithScreen.Instance.ShopHandler;
            Assert.True(UIBlacksmithScreen.Instance.IsVisible());
            Assert.False(profile.BlacksmithShopNeverOpened);
            Run(60);

            // Too few coins: the boots stay locked.
            shop.Show_CardsScreen(0);
            Pick(shop, Boots);
            Assert.Empty(profile.UnlockedEquipments);
            Assert.Equal(6, profile.CollectedCoins);

            // The helmet costs 5: 6 coins become 1, in the profile and in the pouch alike.
            Pick(shop, Helmet);
            Assert.Equal(new[] { Helmet }, profile.UnlockedEquipments);
            Assert.Equal(1, profile.CollectedCoins);
            Assert.Equal(1, Pouch.Instance.CurrentCoinCount);
            // Buying also equips the selected hero, the barbarian, and switches to the hero slots
            // screen.
            Assert.Equal(new[] { Helmet }, profile.FindUnlockedHeroData(PrefabLibrary.BarbarianId).Equipment);
            Assert.True(shop.Screen_Hero.activeSelf);

            // The barbarian already wears it: back to his slots, nothing changes.
            shop.Show_CardsScreen(1);
            Pick(shop, Helmet);
            Assert.True(shop.Screen_Hero.activeSelf);
            Assert.Single(profile.FindUnlockedHeroData(PrefabLibrary.BarbarianId).Equipment);

            // The dwarf takes it from him.
            shop.ChangeSelectedHeroByIndex(1);
            shop.Show_CardsScreen(0);
            Pick(shop, Helmet);
            // The helmet moves between heroes rather than being copied.
            Assert.Empty(profile.FindUnlockedHeroData(PrefabLibrary.BarbarianId).Equipment);
            Assert.Equal(new[] { Helmet }, profile.FindUnlockedHeroData(PrefabLibrary.DwarfId).Equipment);

            // Leaving the shop is followed by a disk read that must show the dwarf's helmet and
            // the 1 remaining coin.
            shop.Show_PreviousScreen();
            Run(60);
            NoExceptions();
            var saved = Saved();
            Assert.Equal(1, saved.CollectedCoins);
            Assert.Equal(new[] { Helmet }, saved.FindUnlockedHeroData(PrefabLibrary.DwarfId).Equipment);
            Assert.Empty(saved.FindUnlockedHeroData(PrefabLibrary.BarbarianId).Equipment);
        }

        [Fact]
        public void CoinsQueuedInThePouchAreSpentFirst()
        {
            var player = BootCamp(p => WinQuests(p, 4));
            var pouch = Pouch.Instance;
            Click(GameObject.Find("BlacksmithTrigger").transform.position);
            var shop = UIBlacksmithScreen.Instance.ShopHandler;
            shop.Show_CardsScreen(0);

            // Coins looted just now are still falling into the pouch when the helmet is bought.
            player.ModifyCollectedCoins(12);
            pouch.AddCoins(12);
            // One frame only, so the coins are still in flight during the purchase.
            Run(1);
            Pick(shop, Helmet);
            // 300 frames let the pouch settle. With 12 coins and the helmet at 5, the count and
            // the number of UICoin children both come to 7.
            Run(300);
            NoExceptions();
            Assert.Equal(7, pouch.CurrentCoinCount);
            Assert.Equal(7, pouch.CoinsRoot.GetComponentsInChildren<UICoin>().Length);
        }

        [Fact]
        public void HeroScreenShowsEquipmentAndKeepsOnlyLongNames()
        {
            // Index 0 is the barbarian, as the later name assertions confirm.
            BootCamp(p => p.UnlockedHeroes[0].Equipment.Add(Helmet));
            var screen = UIHeroScreen.Instance;
            Click(HeroPosition(PrefabLibrary.BarbarianId), 1);
            Assert.True(screen.IsVisible());
            // The fourth child of the first skill row shows the value "10".
            Assert.Equal("10", screen.Root_Skills.GetChild(0).GetChild(3).GetComponent<TMPro.TMP_Text>().text);

            screen.Show_CardsScreen((int)UIHeroScreen.DisplayCardType.Equipment);
            // The equipment card sits at the Equipment index under the first card root.
            var shown = screen.Root_Cards.GetChild(0).GetChild((int)UIHeroScreen.DisplayCardType.Equipment).GetComponent<UICard>();
            Assert.Equal(Helmet, shown.CurrentBasePower.GetComponent<GlobalAssetId>().Id);
            Assert.False(screen.NoEquipmentText.activeSelf);

            // "Al" is rejected and leaves the name empty; " Brakk " is trimmed before it is
            // stored.
            screen.OnEditNameEnded("Al");
            Assert.Equal("", PlayerProfile.Instance.ActiveProfile.UnlockedHeroes[0].CustomName);
            screen.OnEditNameEnded(" Brakk ");
            Assert.Equal("Brakk", PlayerProfile.Instance.ActiveProfile.UnlockedHeroes[0].CustomName);
            screen.Hide();
            Run(60);
            NoExceptions();
            // Hiding the screen is followed by a disk read that must already hold the new name.
            Assert.Equal("Brakk", Saved().FindUnlockedHeroData(PrefabLibrary.BarbarianId).CustomName);
        }

        [Fact]
        public void GravediggerOpensHisScreen()
        {
            BootCamp();
            Click(GameObject.Find("GravediggerTrigger").transform.position);
            Run(30);
            NoExceptions();
            Assert.True(UIGravediggerScreen.Instance.IsVisible());
        }

        [Fact]
        public void MonsterScreenShowsAMonster()
        {
            BootCamp();
            // A fake goblin is spawned at x 60, and the screen is opened from its CreatureClothes.
            var goblin = HeroCamp.Instance.SpawnFakeCreature(CampScene.Goblin, new Vector3(60, 0, 0));
            var screen = UIMonsterScreen.Instance;
            screen.Show(goblin.GetComponentInChildren<CreatureClothes>());
            Run(30);
            Assert.True(screen.IsVisible());
            Assert.Equal("10", screen.Root_Skills.GetChild(0).GetChild(3).GetComponent<TMPro.TMP_Text>().text);
            // The description must include the localized text for unpredictable AI.
            Assert.Contains(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Monster.AI.Unpredictable"), screen.Description.GetComponent<TMPro.TMP_Text>().text);
            screen.Show_CardsScreen();
            screen.Hide();
            Run(60);
            NoExceptions();
            Assert.False(screen.IsVisible());
        }
    }
}
