using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    public class TooltipIconTests : EngineTest
    {
        [Fact]
        public void HoverShowsTooltipsAndCreatureShowsStatusIcons()
        {
            Creatures.CombatWorld();
            var extraIcon = Icons.NewSprite("ExtraAction");
            Icons.Setup("HeroCamp.TiredDebuff", extraIcon);   // "Tired: {0} health" stands in for the extra-action text

            // A monster whose Evasion (1 in 1) is an active status from Initialize, with a passive-skill tooltip on its clothes.
            var evasionIcon = Icons.NewSprite("Evasion");
            var evasion = Creatures.Power<EvasionPower>("Evasion", CardGroupId.Unknown, PowerTargetAcquireId.None, PowerCastingTypeId.CastOnGround);
            evasion.GetComponent<BasePower>().OverheadStatusIcon = evasionIcon;
            Icons.Tooltip(evasion, "Monster.AI.Unpredictable", evasionIcon);
            var skin = Creatures.Skin("Mummy", PrefabLibrary.MummyBasicId, CreatureTeamId.Monsters, 5, Creatures.Sword(1, 1), evasion);
            Icons.Tooltip(skin, "Monster.AI.Closest");
            var mummy = Creatures.Spawn(skin, 3, 3, Creatures.DM);
            mummy.PrimaryActions.Set(2);
            EngineLoop.RunFrames(3);

            // Icons: one per active status power plus one per extra action, centred in a row.
            var root = mummy.GetComponent<OverheadIconManager>().Root.transform;
            var shown = Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).GetComponent<OverheadIcon>()).Where(i => i.gameObject.activeSelf).ToList();
            Assert.Equal(new[] { evasionIcon, extraIcon }, shown.Select(i => i.GetComponent<SpriteRenderer>().sprite));
            Assert.Equal(new[] { -0.5f, 0.5f }, shown.Select(i => i.GridSlot));

            // Pointer over the creature's tile, as PlayerInput.Update raycasts it each frame.
            var input = PlayerInput.Instance;
            var tile = Creatures.Area.TileAt<MapObject>(new Vector2Int(3, 3));
            for (int i = 0; i < 10; i++) { input.HandleOnHoverTooltip(tile); EngineLoop.Frame(); }
            var rows = input.OnHoverTooltip_RootOverheadIconTips;
            var texts = Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i)).Where(r => r.gameObject.activeSelf)
                .Select(r => r.GetChild(1).GetComponent<TMP_Text>().text).ToList();
            Assert.Equal(new[] { "Unpredictable", "Attacks the closest hero", "Tired: 1 health" }, texts);
            Assert.True(rows.GetChild(0).GetChild(0).gameObject.activeSelf);    // the status row shows its icon
            Assert.False(rows.GetChild(1).GetChild(0).gameObject.activeSelf);   // the passive row has none
            Assert.True(input.OnHoverTooltip_Root.alpha > 0.5f);

            // Pointer leaves the board; the extra action is spent and its icon goes.
            input.HandleOnHoverTooltip(null);
            mummy.PrimaryActions.Set(1);
            EngineLoop.RunFrames(2);
            Assert.Equal(0f, input.OnHoverTooltip_Root.alpha);
            Assert.All(Enumerable.Range(0, rows.childCount), i => Assert.False(rows.GetChild(i).gameObject.activeSelf));
            Assert.Single(Enumerable.Range(0, root.childCount), i => root.GetChild(i).gameObject.activeSelf);
            Creatures.NoErrors();
        }
    }
}
