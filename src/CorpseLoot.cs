/*
 * A corpse that can be looted once. The first search switches its graphics to the looted set and
 * plays a sound, then a roll decides the outcome. On a win, one coin is added to the game total
 * and a coin animation plays. Otherwise, if the searcher is known, a localized "found nothing"
 * line is queued as that creature's speech.
 */
using DG.Tweening;
using UnityEngine;
using Assets.SimpleLocalization.Scripts;

public class CorpseLoot : Searchable
{
    public enum State
    { 
        Undiscovered,
        Looted
    }

    public State CurrentState;

    public GameObject[] CorpseGraphics;
    public GameObject[] CorpseGraphicsLooted;

    public AudioClip[] Sfx;    

	public override void Search(EventArguments eventArguments)
	{
		base.Search(eventArguments);

        // base.Search still runs on every search; only the looting itself is skipped after the
        // first time.
        if (CurrentState == State.Looted)
        {
            return;
        }

        // The state is set before the roll, so even an empty result leaves the corpse looted.
        SetState(State.Looted);

		SearchArgs searchArgs = eventArguments as SearchArgs;

		Transform target = null;

		if (searchArgs != null)
		{
			target = searchArgs.CreatureRef.transform;
		}

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(Sfx);
        // A roll of 6 or less pays out a coin; anything higher shows the found-nothing message.
        if (RNG.Next(1, 11) <= 6)
        {            
            int amount = 1;

            SingletonMonoBehaviour<Game>.Instance.CoinsCollected += amount;

            // The coin animation starts half a unit right of and one and a half units above the
            // corpse's position.
            Vector2 position = (Vector2)(transform.position) + new Vector2(0.5f, 1.5f);
            SingletonMonoBehaviour<LootBag>.Instance.PlayGetCoinsAnimation(position, amount);
        }
        else
        {
            // When the search came without SearchArgs there is no creature to speak, so an empty
            // result shows nothing.
            if (target)
            {
                MessageData talkData = new MessageData();
                talkData.TargetRef = target;
                talkData.Message = LocalizationManager.Localize("CharacterSpeech.FoundNothing");
                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(talkData);
            }
        }
    }

    /// <summary>
    /// Toggles the two graphic sets in opposite directions, so exactly one set is visible for
    /// either state.
    /// </summary>
    private void SetState(State state)
    {
        this.CurrentState = state;

        switch (CurrentState)
        {
            case State.Undiscovered:

                foreach (var go in CorpseGraphics)
                {
                    go.SetActive(true);
                }

                foreach (var go in CorpseGraphicsLooted)
                {
                    go.SetActive(false);
                }
                break;
            case State.Looted:

                foreach (var go in CorpseGraphics)
                {
                    go.SetActive(false);
                }

                foreach (var go in CorpseGraphicsLooted)
                {
                    go.SetActive(true);
                }
                break;
        }
    }

}
