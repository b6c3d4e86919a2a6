/*
 * Checks the duplicate-card rune end to end. A combat world holds a hero carrying the rune and an
 * ally whose skin lists one hero card, which the ally also holds. The player sends a UsePower
 * command aimed at the ally's square. The choose-card screen must then show exactly that card.
 * Clicking it copies the card to the caster, and the ally still holds only its own copy.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static GameTests.Creatures;

namespace GameTests
{
    /// <summary>UIChooseCardScreen and Rune_DuplicateCardPower's use, through the commands the game sends.</summary>
    public class ChooseCardTests : EngineTest
    {
        [Fact]
        public void DuplicateCardRune_ShowsTargetsHeroCards_AndClickedCardIsAddedToCaster()
        {
            CombatWorld();
            new GameObject("InputActions").AddComponent<InputActions>();
            SingletonMonoBehaviour<SteamLobby>.Instance = new GameObject("SteamLobby").AddComponent<SteamLobby>();
            PlayerInput.Instance.PlayerRef = (HumanPlayer)Human;
            ProfilesUi.Localization();
            var screen = ChooseCard.Screen();

            // The ally's skin lists one hero card, which it also holds; the rune copies it to the caster.
            var heroCard = Power<FireballPower>("Fireball", CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, PowerCastingTypeId.CastOnGround);
            heroCard.AddComponent<Damage>().Id = DamageId.Magic;
            var allySkin = Skin("Dwarf", PrefabLibrary.DwarfId, CreatureTeamId.Heroes, 10, Sword(), heroCard);
            allySkin.GetComponent<CreatureClothes>().HeroCards = new[] { heroCard };
            PrefabLibrary.Instance.AllAvailablePlayerCharacters = new[] { allySkin };
            var hero = Barbarian(2, 2);
            var ally = Spawn(allySkin, 2, 3, Human);
            var rune = Power<Rune_DuplicateCardPower>("DuplicateCard", CardGroupId.RuneCard, PowerTargetAcquireId.NTargets, PowerCastingTypeId.CastOnGround);
            hero.AddNewPower(rune);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveTurnCharacter == hero && Turns.IsAvaiableForPlayerInput(), 600));

            // The command addresses powers by a byte index into hero.Powers, so the rune's slot is
            // found by matching its original prefab.
            var index = hero.Powers.FindIndex(s => s.OriginalPrefabRef == rune);
            PlayerInput.Instance.PerformCommand(new InputActions.UsePower_InputCommand
            {
                Group = InputActions.InputPowerGroupId.CreaturePower, PowerIndex = (byte)index, TargetSquare = ally.AsMapObject.GridPosition,
            });
            Assert.True(EngineLoop.RunUntil(() => screen.IsVisibleAndInteractive(), 600), EngineLoop.LastException?.ToString());
            // Only the first card slot is active, because the ally's skin lists a single hero
            // card.
            Assert.True(screen.Root_Cards.GetChild(0).gameObject.activeSelf);
            Assert.False(screen.Root_Cards.GetChild(1).gameObject.activeSelf);
            Assert.Same(heroCard, screen.Root_Cards.GetChild(0).GetComponent<UIPower>().PowerSlotRef.OriginalPrefabRef);

            ChooseCard.Click(screen, 0);
            Settle();
            Assert.True(EngineLoop.RunUntil(() => !screen.IsVisible(), 600));
            Assert.Contains(hero.Powers, s => s.OriginalPrefabRef == heroCard);
            // The ally keeps exactly one copy, so the card was duplicated for the caster and not
            // moved away from the ally.
            Assert.Single(ally.Powers, s => s.OriginalPrefabRef == heroCard);
            NoErrors();
        }
    }
}
