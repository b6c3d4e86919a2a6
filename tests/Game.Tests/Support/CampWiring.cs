/*
 * Uses reflection to fill the references a prefab's inspector would hold, so screens can be built
 * without scene assets. Fill walks the serialized fields of a component and of its base types up
 * to MonoBehaviour, leaving readonly and already-set fields alone. For each null field it makes a
 * value: a child object for GameObject and Transform fields, a new component for UI-like component
 * fields (itself filled, up to five levels deep), an empty array, or a new curve, event or short
 * clip. Shape then adds the extra children that some game UI types expect.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests.Support
{
    /// <summary>
    /// Fills the inspector references a screen prefab would hold: each unset GameObject, Transform or component
    /// field gets its own child object, unset curves get a curve, unset clip arrays get one clip and unset arrays
    /// are empty. Game components made this way are filled the same way. Build under an inactive root.
    /// </summary>
    public static class CampWiring
    {
        /// <summary>
        /// These field types can't be added as they are: TMP_Text becomes TextMeshProUGUI, and
        /// Graphic and MaskableGraphic become Image. Other abstract types are left null.
        /// </summary>
        private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(TMP_Text), typeof(TextMeshProUGUI) },
            { typeof(Graphic), typeof(Image) },
            { typeof(MaskableGraphic), typeof(Image) },
        };

        /// <summary>
        /// Every child gets a RectTransform, and passing false to SetParent keeps its local
        /// coordinates at zero.
        /// </summary>
        public static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            var c = go.AddComponent<T>();
            Fill(c);
            return c;
        }

        public static Component Add(GameObject go, Type type)
        {
            // A LocalizeTextTMP needs a text component on its object, so one is added first when
            // none exists.
            if (type == typeof(LocalizeTextTMP) && go.GetComponent<TMP_Text>() == null)
                go.AddComponent<TextMeshProUGUI>();
            // A component of this type already on the object is reused and filled again, rather
            // than a second one being added.
            var c = go.GetComponent(type) ?? go.AddComponent(type);
            Fill(c, 0);
            return c;
        }

        public static void Fill(Component c) => Fill(c, 0);

        private static void Fill(Component c, int depth)
        {
            // Filling stops past depth 4, so nesting that starts from Add reaches five levels.
            // Components from the assembly that holds GameObject are not filled.
            if (depth > 4 || c.GetType().Assembly == typeof(GameObject).Assembly) return;
            FillFields(c, depth);
            // Shape runs after the fields exist, because it reads them.
            Shape(c);
        }

        private static void FillFields(Component c, int depth)
        {
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only the fields Unity serializes are filled: public ones, and others marked
                    // SerializeField.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Values set before Fill are kept, so any hand wiring has to come before the
                    // call.
                    if (f.IsInitOnly || f.GetValue(c) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(AnimationCurve)) f.SetValue(c, new AnimationCurve());
                    else if (ft == typeof(AudioClip[])) f.SetValue(c, new[] { AudioClip.Create(f.Name, 4410, 1, 44100, false) });
                    else if (ft == typeof(AudioClip)) f.SetValue(c, AudioClip.Create(f.Name, 4410, 1, 44100, false));
                    else if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft == typeof(GameObject)) f.SetValue(c, Child(c.transform, f.Name));
                    else if (ft == typeof(Transform) || ft == typeof(RectTransform)) f.SetValue(c, Child(c.transform, f.Name).transform);
                    else if (typeof(Component).IsAssignableFrom(ft) && !IsSingleton(ft) && IsUIPart(ft))
                    {
                        var type = Concrete.TryGetValue(ft, out var k) ? k : ft;
                        if (type.IsAbstract) continue;
                        var child = Child(c.transform, f.Name);
                        if (type == typeof(LocalizeTextTMP)) child.AddComponent<TextMeshProUGUI>();
                        var made = child.AddComponent(type);
                        f.SetValue(c, made);
                        // The new component is filled one level deeper.
                        Fill(made, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the children that some types expect beyond their fields: three State children under
        /// an empty UISelectable.StatesRoot, a LocalizeTextTMP on a card's name, a CanvasGroup on a
        /// container's locked graphics, an Image child under its equipped-by icon, and an Image on
        /// a card's glow background. Each step checks first, so filling a component twice adds
        /// nothing twice.
        /// </summary>
        private static void Shape(Component c)
        {
            if (c is UISelectable selectable && selectable.StatesRoot.childCount == 0)
                for (int i = 0; i < 3; i++)
                    Child(selectable.StatesRoot, "State" + i);
            if (c is UICard card && card.CardName.GetComponent<LocalizeTextTMP>() == null)
                card.CardName.gameObject.AddComponent<LocalizeTextTMP>();
            if (c is UICardContainer container && container.LockedGraphics.GetComponent<CanvasGroup>() == null)
                container.LockedGraphics.AddComponent<CanvasGroup>();
            if (c is UICardContainer icon && icon.HeroIconEquippedBy.transform.childCount == 0)
                Child(icon.HeroIconEquippedBy.transform, "Icon").AddComponent<Image>();
            if (c is UICard glowCard && glowCard.GlowBackground.GetComponent<Image>() == null)
                glowCard.GlowBackground.AddComponent<Image>();
        }

        private static bool IsUIPart(Type t)
        {
            // Returns true for any type outside the game's assembly, for game types whose name
            // starts with UI (except UIHerocampShopHandler), and for LocalizeTextTMP. A UICard
            // field therefore always gets a component.
            return t.Assembly != typeof(HeroCamp).Assembly || (t.Name.StartsWith("UI") && t != typeof(UIHerocampShopHandler)) || t == typeof(LocalizeTextTMP);
        }

        private static bool IsSingleton(Type t)
        {
            // Walks the base types looking for SingletonMonoBehaviour<>; FillFields never creates
            // a component for a field of such a type.
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>)) return true;
            return false;
        }
    }
}
