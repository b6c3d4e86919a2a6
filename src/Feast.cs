/*
 * A searchable feast that heals the first searcher and then hides its food. Start shows one random
 * child on every food graphic, using the same index for all. The first Search switches to
 * Revealed, hides the graphics and heals the searcher with the Healing component's next roll,
 * while later searches only run the base search.
 */
using Unity.VisualScripting;
using UnityEngine;
using Random = UnityEngine.Random;

public class Feast : Searchable
{
    public enum State
    {
        Undiscovered,
        Revealed,
    }

    public State CurrentState;
    public GameObject[] FoodGraphics;
    public AudioClip[] Sfx;
    
    private void Start()
    {
        // The range comes from the first graphic's child count, so a graphic with fewer children
        // than the chosen index shows none.
        int randomFoodIndex = Random.Range(0, FoodGraphics[0].transform.childCount);
        foreach (GameObject go in FoodGraphics)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.SetActive(i == randomFoodIndex);
            }
        }
    }

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);
        if (CurrentState == State.Revealed) return;

        SetState(State.Revealed);

        SearchArgs args = eventArguments as SearchArgs;
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(Sfx);
        args.CreatureRef.GetComponent<Health>().ReceiveHealSource(
            GetComponent<Healing>().GetNextHealingAndRoll(),
            args.CreatureRef.AsMapObject, null);
    }

    private void SetState(State state)
    {
        CurrentState = state;
        switch (CurrentState)
        {
            case State.Undiscovered:
            {
                foreach (GameObject food in FoodGraphics)
                {
                    food.SetActive(true);
                }
                break;
            }
            case State.Revealed:
            {
                foreach (GameObject food in FoodGraphics)
                {
                    food.SetActive(false);
                }
                break;
            }
        }
    }
}
