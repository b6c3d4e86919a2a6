// The choose-card modal (CHOOSECARD helper) as the game UI prefab holds it: Root with its fader, Root_Cards with
// card slots (UIPower), each slot's EventTrigger wired PointerClick → UIChooseCardScreen.OnCardSelected(index).
using UnityEngine;
using UnityEngine.EventSystems;
using GameTests.Support;

namespace GameTests
{
    public static class ChooseCard
    {
        /// <summary>Builds the screen inactive, wires it, then activates it (Awake/Start run as on scene load).</summary>
        public static UIChooseCardScreen Screen(int slots = 3)
        {
            var go = new GameObject("UIChooseCardScreen");
            go.SetActive(false);
            var screen = (UIChooseCardScreen)CampWiring.Add(go, typeof(UIChooseCardScreen));
            screen.HighlightedCard = null;
            screen.Root.AddComponent<UIScreenFader>();
            for (int i = 0; i < slots; i++)
            {
                var card = CampWiring.Child(screen.Root_Cards, "Card" + i);
                var power = CampWiring.Add<UIPower>(card);
                foreach (var face in new[] { power.UIHeroCardRef, power.UIEquipmentCardRef, power.UIRuneCardRef })
                    face.CollisionImage.gameObject.AddComponent<UnityEngine.UI.Image>();
                var trigger = power.UIHeroCardRef.CollisionImage.gameObject.AddComponent<EventTrigger>();
                var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                int index = i;
                entry.callback.AddListener(_ => screen.OnCardSelected(index));
                trigger.triggers.Add(entry);
            }
            screen.Root.SetActive(false);
            go.SetActive(true);
            return screen;
        }

        /// <summary>Clicks a card slot as the pointer would: its EventTrigger's PointerClick.</summary>
        public static void Click(UIChooseCardScreen screen, int index)
        {
            screen.Root_Cards.GetChild(index).GetComponentInChildren<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
        }
    }
}
