// Builders for the hover tooltip and overhead status icons (owned by the ICONS helper).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests
{
    public static class Icons
    {
        public static Sprite NewSprite(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);

        /// <summary>
        /// Adds to the CombatWorld what the game's prefabs and scene hold for tips and icons: the creature template's
        /// OverheadIconManager with a Root of pooled OverheadIcons (SpriteRenderer), PlayerInput's tooltip root and rows
        /// (child 0 Image, child 1 TMP text), the localization controller, and an ExtraActionPowerPrefab with its
        /// OnHoverTooltip (the key is formatted with the number of extra actions) and overhead icon.
        /// </summary>
        public static void Setup(string extraActionKey, Sprite extraActionIcon, int pooledIcons = 4, int tooltipRows = 4)
        {
            ProfilesUi.Localization();

            var template = PrefabLibrary.Instance.CreatureTemplate;
            var manager = template.AddComponent<OverheadIconManager>();
            manager.Root = Creatures.Child(template, "OverheadIcons");
            for (int i = 0; i < pooledIcons; i++)
            {
                var icon = Creatures.Child(manager.Root, "Icon" + i);
                icon.AddComponent<SpriteRenderer>();
                icon.AddComponent<OverheadIcon>();
                icon.SetActive(false);
            }

            var extra = Creatures.Power<SkipTurnPower>("ExtraAction", CardGroupId.Unknown, PowerTargetAcquireId.None, PowerCastingTypeId.CastOnGround);
            extra.GetComponent<BasePower>().OverheadStatusIcon = extraActionIcon;
            extra.AddComponent<OnHoverTooltip>().LocalDataTooltip = new TextData(extraActionKey);
            PrefabLibrary.Instance.ExtraActionPowerPrefab = extra;

            var input = PlayerInput.Instance;
            var root = new GameObject("OnHoverTooltip");
            input.OnHoverTooltip_Root = root.AddComponent<CanvasGroup>();
            input.OnHoverTooltip_Root.alpha = 0;   // hidden until something is hovered
            input.OnHoverTooltip_RootOverheadIconTips = Creatures.Child(root, "Tips").transform;
            for (int i = 0; i < tooltipRows; i++)
            {
                var row = Creatures.Child(input.OnHoverTooltip_RootOverheadIconTips.gameObject, "Tip" + i);
                Creatures.Child(row, "Icon").AddComponent<Image>();
                Creatures.Child(row, "Text").AddComponent<TextMeshProUGUI>();
            }
        }

        /// <summary>Adds an OnHoverTooltip with the given key (and icon) to a prefab, as its inspector holds it.</summary>
        public static OnHoverTooltip Tooltip(GameObject prefab, string key, Sprite icon = null)
        {
            var tip = prefab.AddComponent<OnHoverTooltip>();
            tip.LocalDataTooltip = new TextData(key);
            tip.Icon = icon;
            return tip;
        }
    }
}
