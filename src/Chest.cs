/*
 * Handles searching a chest whose state is stored as a byte in the map object's properties. A
 * search plays a short bounce, then either swaps to the opened visuals and awards coins and loot
 * cards or shows an empty message, or hides the chest and spawns a monster that joins the
 * computer's command. The chest holds an ActiveEvents entry in CharacterTurnSystem from the start
 * of the bounce until a delay after the outcome, so turns do not advance in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Chest : Searchable
{
    public enum State : byte
    {
        HasLoot,
        Empty,
        Open,
        HasMonster
    }

    public AudioClip[] OpenSound;
    public GameObject[] Closed;
    public GameObject[] Opened;

    public TreasureCard[] LootPool;
    public int? FixedLootCount;

    /// <summary>
    /// A missing stored byte means HasLoot.
    /// </summary>
    public State MyState
    {
        get
        {
            byte? b = GetComponent<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.ChestState_Byte);
            if (b.HasValue)
            {
                return (State)b.Value;
            }
            return State.HasLoot;
        }
    }

    /// <summary>
    /// Outside the Creator, an already opened chest shows its opened objects on load.
    /// </summary>
    void Start()
    {
        if (SingletonMonoBehaviour<Creator>.Instance == false && MyState == State.Open)
        {
            for (int i = 0; i < Opened.Length; i++)
            {
                Opened[i].SetActive(true);
            }

            for (int i = 0; i < Closed.Length; i++)
            {
                Closed[i].SetActive(false);
            }
        }
    }

    public float UpAnimationDistance = 0.2f;

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);
        // Released only by DelayExit, after the bounce and the outcome delay.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        var startPos = (Vector2)this.transform.position;
        var toPos = startPos + Vector2.up * UpAnimationDistance;
        var sequence = DOTween.Sequence();

        sequence.Append(this.transform.DOMove(toPos, 0.1f).SetEase(Ease.OutSine));
        sequence.Append(this.transform.DOMove(startPos, 0.1f).SetEase(Ease.InOutSine));
        // The outcome runs after both 0.1-second moves finish.
        sequence.AppendCallback(() => OnAnimationCompleted(eventArguments));
    }

    private void OnAnimationCompleted(EventArguments eventArguments)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(this.OpenSound);
        SearchArgs a = eventArguments as SearchArgs;
        Transform owner = null;
        if (a != null)
        {
            owner = a.CreatureRef.transform;
        }

        State state = this.MyState;
        float animDelay = 0.4f;

        if (state == State.HasMonster)
        {
            // The hold lasts half the fade time instead of the default 0.4 seconds.
            animDelay = this.GetComponent<MapObjectAnimations>().MoveUpFade_TimeLength * 0.5f;

            this.GetComponent<MapObjectAnimations>().MoveUpFade();
            // The fading chest stops blocking paths so the spawned monster can occupy its grid
            // cell.
            this.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.None;

            var pos = this.GetComponent<MapObject>().GridPosition;
            GameObject prefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(PrefabLibrary.ChestMonsterId);
            GameObject clone = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Spawn(prefab, pos);
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(clone.GetComponent<MapObject>());
            clone.GetComponent<Creature>().RegisterWithTurnSystem();
            clone.GetComponent<MapObjectAnimations>().SpawnFall(false);
            SingletonMonoBehaviour<Game>.Instance.GetPlayer(PlayerId.ComputerDungeonMaster).AddCreatureToMyCommand(clone.GetComponent<Creature>());
        }
        else
        {
            for (int i = 0; i < Opened.Length; i++)
            {
                Opened[i].SetActive(true);
            }

            for (int i = 0; i < Closed.Length; i++)
            {
                Closed[i].SetActive(false);
            }
        }

        switch (state)
        {
            //award gold
            case State.HasLoot:
                {
                    // Normally 2 coins, or 3 when the die shows 8 or more; FixedLootCount
                    // overrides the die entirely.
                    int die = RNG.Next(1, 11);
                    int coins = 2;

                    if (this.FixedLootCount.HasValue)
                    {
                        coins = this.FixedLootCount.Value;
                    }
                    else if (die >= 8)
                    {
                        coins++;
                    }

                    SingletonMonoBehaviour<Game>.Instance.CoinsCollected += coins;

                    Vector2 pos = (Vector2)this.transform.position + new Vector2(0.5f, 1.5f);
                    SingletonMonoBehaviour<LootBag>.Instance.PlayGetCoinsAnimation(pos, coins);

                    // The loot screen opens only when the pool has cards.
                    if (this.LootPool.Length > 0)
                    {
                        SingletonMonoBehaviour<UILootCardScreen>.Instance.Populate(new List<TreasureCard>(this.LootPool));
                        SingletonMonoBehaviour<UILootCardScreen>.Instance.Show();
                    }

                    break;
                }

            //to display empty message if it was opened by a hero and it's empty
            case State.Empty:
                {
                    // The empty message needs a speaker, so it is shown only when the arguments
                    // are SearchArgs.
                    if (owner)
                    {
                        MessageData d = new MessageData();
                        d.TargetRef = owner;
                        d.Message = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.ChestIsEmpty");
                        SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(d);
                    }
                    break;
                }
        }

        // Open and HasMonster award nothing in the switch; every state still releases the hold
        // after animDelay.
        StartCoroutine(DelayExit(animDelay));
    }

    IEnumerator DelayExit(float delay)
    {
        yield return new WaitForSeconds(delay);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
