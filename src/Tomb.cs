/*
 * Searchable tomb whose contents come from a state byte stored in its MapObjectProperties. On
 * Start it hides lid and gold objects to match that state. Search plays a sound, registers the
 * tomb as an active turn event and lifts the first visible lid. When the lift ends, the tomb
 * grants coins, spawns one mummy near the searcher or shows a found-nothing message, then removes
 * the event 0.4 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using UnityEngine;

public class Tomb : Searchable
{
    public AudioClip[] OpenSound;
    public GameObject[] Lead;
    public GameObject[] Gold;

    /// <summary>
    /// Read again on every access; a missing TombState byte counts as SealedWithLoot.
    /// </summary>
    public Tomb.State MyState => (Tomb.State)(GetComponent<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.TombState_Byte) ?? (byte)Tomb.State.SealedWithLoot);

    private void Start()
    {
        // Visuals are adjusted only when no Creator singleton instance exists.
        if (!SingletonMonoBehaviour<Creator>.Instance)
        {
            switch (MyState)
            {
                case Tomb.State.SealedWithLoot:
                    break;

                case Tomb.State.SealedNoLoot:
                    foreach (var item in Gold)
                    {
                        item.SetActive(false);
                    }
                    break;

                case Tomb.State.OpenWithGold:
                    foreach (var item in Lead)
                    {
                        item.SetActive(false);
                    }
                    break;

                case Tomb.State.OpenAndEmpty:
                    foreach (var item in Lead)
                    {
                        item.SetActive(false);
                    }
                    foreach (var item in Gold)
                    {
                        item.SetActive(false);
                    }
                    break;

                case Tomb.State.SealedWithEnemy:
                    foreach (var item in Gold)
                    {
                        item.SetActive(false);
                    }
                    break;
            }
        }
    }

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);

        // The tomb is removed again in DelayExit, so it stays in ActiveEvents through the lid
        // animation and the outcome.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSound);

        Transform leadCandidate = null;

        // Only the first Lead object that is active in the hierarchy is animated.
        foreach (var item in Lead)
        {
            if (item.activeInHierarchy)
            {
                leadCandidate = item.transform;
                break;
            }
        }

        // An open tomb has no lid left to lift.
        if (leadCandidate == null)
        {
            OnAnimationCompleted(eventArguments);
            return;
        }

        // The lid rises 3.5 local units over 1.1 seconds. Its fade starts at 0.9 seconds and lasts
        // 0.15, so it is invisible from 1.05 seconds, just before the move ends and the outcome
        // runs.
        var targetPos = leadCandidate.localPosition + Vector3.up * 3.5f;

        leadCandidate.GetComponent<SpriteRenderer>().DOFade(0, 0.15f).SetDelay(0.9f);

        leadCandidate.DOLocalMoveY(targetPos.y, 1.1f).SetEase(Ease.InQuad).OnComplete(() =>
        {
            OnAnimationCompleted(eventArguments);
        });
    }

    private void OnAnimationCompleted(EventArguments eventArguments)
    {
        // If eventArguments is not SearchArgs, there is no searching hero, and the found-nothing
        // message is skipped.
        var searchArgs = eventArguments as SearchArgs;

        Transform searchingHero = null;

        if (searchArgs != null)
        {
            searchingHero = searchArgs.CreatureRef.transform;
        }

        if (MyState == State.SealedWithLoot)
        {
            // The roll adds one coin at 5 or more and another at 8 or more: a roll of 4 gives 1
            // coin, 7 gives 2 and 10 gives 3.
            var rng = RNG.Next(1, 11);

            var amount = 1;

            if (rng >= 5)
            {
                amount += 1;
            }

            if (rng >= 8)
            {
                amount += 1;
            }

            SingletonMonoBehaviour<Game>.Instance.CoinsCollected += amount;

            Transform goldCandidate = null;

            foreach (var item in Gold)
            {
                if (item.activeInHierarchy)
                {
                    goldCandidate = item.transform;
                    break;
                }
            }

            var animationStartPos = (Vector2)goldCandidate.position + new Vector2(0, 1.75f);

            SingletonMonoBehaviour<LootBag>.Instance.PlayGetCoinsAnimation(animationStartPos, amount);
        }
        else if (MyState == State.SealedWithEnemy)
        {
            var mapObject = searchArgs.CreatureRef.GetComponent<MapObject>();

            var basePos = mapObject.GridPosition;

            var posList = new List<Vector2Int>();

            // For distances 1 to 5, checks right, left, down and up in turn; the left and up
            // offsets step past the creature's extra size. With Size (2,2) at (10,10), i = 1 gives
            // (11,10), (8,10), (10,9) and (10,12).
            for (int i = 1; i < 6; i++)
            {
                posList.Add(basePos + Vector2Int.right * i);
                posList.Add(basePos + Vector2Int.left * (mapObject.Size.x - 1) + Vector2Int.left * i);
                posList.Add(basePos + Vector2Int.down * i);
                posList.Add(basePos + Vector2Int.up * (mapObject.Size.y - 1) + Vector2Int.up * i);
            }

            foreach (var item in posList)
            {
                // Only the first valid position gets a mummy, so nearer tiles win, and right is
                // tried first at each distance.
                if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.IsCreatureSpawnPositionValid(item))
                {
                    var mummyBasic = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(PrefabLibrary.MummyBasicId);
                    // The mummy is inserted into the map, registered with the turn system, given
                    // its spawn fall animation and put under the computer dungeon master's
                    // command.
                    var result = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Spawn(mummyBasic, item);

                    SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(result.GetComponent<MapObject>());
                    result.GetComponent<Creature>().RegisterWithTurnSystem();
                    result.GetComponent<CreatureAnimations>().SpawnFall();
                    SingletonMonoBehaviour<Game>.Instance.GetPlayer(PlayerId.ComputerDungeonMaster).AddCreatureToMyCommand(result.GetComponent<Creature>());

                    break;
                }
            }
        }
        else
        {
            // SealedNoLoot, OpenWithGold and OpenAndEmpty all end here.
            if (searchingHero)
            {
                var messageData = new MessageData();
                messageData.TargetRef = searchingHero;
                messageData.Message = LocalizationManager.Localize("CharacterSpeech.FoundNothing");
                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);
            }
        }

        StartCoroutine(DelayExit());
    }

    private IEnumerator DelayExit()
    {
        // Waits 0.4 seconds after the outcome starts before removing the tomb from ActiveEvents.
        yield return new WaitForSeconds(0.4f);

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    public enum State : byte
    {
        SealedWithLoot,
        SealedNoLoot,
        OpenWithGold,
        OpenAndEmpty,
        SealedWithEnemy
    }
}
