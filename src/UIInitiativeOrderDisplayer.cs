/*
 * Shows the battle turn order as a row of pre-made slots under OrderLayout. Each frame while
 * playing, it copies the turn order, drops creatures with no primary actions left, hides every
 * slot, and refills the first slots through UIInitiativeOrderElement.SetCreature.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIInitiativeOrderDisplayer : MonoBehaviour
{
    public GameObject Root;
    public Transform OrderLayout;

    void Start()
    {
        Root.SetActive(false);
        // The object starts inactive, so Update runs only once something else activates it.
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        if (Game.Instance.State != Game.GameStateId.Playing)
        {
            return;
        }

        // Build order
        var creatures = new List<Creature>();
        // Works on a copy so the removals below never alter the turn system's own list.
        creatures.AddRange(CharacterTurnSystem.Instance.BattleTurnOrder);

        // Delete creatures without actions
        for (int i = 0; i < creatures.Count; i++)
        {
            if (creatures[i].PrimaryActions.Amount < 1)
            {
                creatures.RemoveAt(i);
                // Steps back so the element that shifted into slot i is checked as well: for [A
                // with 0 actions, B], A is removed, i returns to 0 and B is tested.
                i--;
            }
        }

        if (creatures.Count == 0 || SkullOfFate.Instance.HeroTrappedInsideSkull)
        {
            Root.SetActive(false);
        }
        else
        {
            Root.SetActive(true);

            // HIDE all
            for (int i = 0; i < OrderLayout.childCount; i++)
            {
                OrderLayout.GetChild(i).gameObject.SetActive(false);
            }

            // SHOW
            int number = Mathf.Min(OrderLayout.childCount, creatures.Count);
            // With 5 slots and 3 creatures, slots 0 to 2 are filled and 3 and 4 stay hidden. With
            // 8 creatures, only the first 5 are shown.
            for (int i = 0; i < number; i++)
            {
                var c = OrderLayout.GetChild(i).GetComponent<UIInitiativeOrderElement>();
                c.SetCreature(creatures[i]);
                c.gameObject.SetActive(true);
            }
        }
    }
}
