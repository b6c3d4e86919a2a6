/*
 * A searchable bookcase that slides one cell along its long axis on its first search. Direction
 * comes from the footprint shape and OpenTowardsTheLocalRight. The search is refused when a
 * creature stands two cells ahead. While the tween runs, the bookcase sits in ActiveEvents.
 * Afterwards its map position is updated, and the uncovered cell is checked for a SecretDoor or
 * RemoteTrigger; if neither is there, a message says nothing was found.
 */
using DG.Tweening;
using UnityEngine;

public class Bookcase : Searchable
{
    public State state = State.Closed;
    public AudioClip[] DiscoverSFX;
    public bool OpenTowardsTheLocalRight = true;
    public Ease AnimationEase = Ease.OutExpo;
    public float MovementLength = 0.4f;

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);

        // base.Search runs on every search, but only the first one moves the bookcase.
        if (state == State.Open)
        {
            return;
        }

        state = State.Open;
        Move(eventArguments);
    }

    public override bool CanPerformSearch()
    {
        bool canPerform = true;

        MapObject me = GetComponent<MapObject>();
        Vector2Int dir = GetMovementDirectionBasedOnRotation(me);
        // Example: at (3,5) with dir (1,0) the checked cell is (5,5); any Creature there blocks
        // the search.
        Vector2Int stepBlockOnTop = me.GridPosition + dir * 2;
        Creature block = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(stepBlockOnTop);

        if (block)
        {
            return false;
        }

        return canPerform;
    }

    public override string GetPhraseForSearchFailure()
    {
        MapObject me = GetComponent<MapObject>();
        Vector2Int dir = GetMovementDirectionBasedOnRotation(me);
        Vector2Int stepBlockOnTop = me.GridPosition + dir * 2;
        Creature block = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(stepBlockOnTop);
        // Finds the blocking creature the same way as CanPerformSearch and inserts its localized
        // hero class into the failure phrase.
        string name = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(block.GetComponentInChildren<CreatureClothes>().HeroClass);
        string phrase = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.SearchFailedByCreature", name);

        return phrase;
    }

    public override void PlayAnimationForSearchFailure()
    {
        MapObject me = GetComponent<MapObject>();
        Vector2Int dir = GetMovementDirectionBasedOnRotation(me);
        Vector2 endPos = Queries.GetRenderCoordinatesFromGridCell(me.GridPosition + dir);
        // The nudge travels 40% of the way toward the next cell and back, in two yoyo loops of
        // 0.35 × MovementLength each; the grid position never changes.
        Vector2 toPos = Vector2.Lerp(Queries.GetRenderCoordinatesFromGridCell(me.GridPosition), endPos, 0.4f);

        transform.DOMove(toPos, MovementLength * 0.35f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo);
    }

    void Move(EventArguments eventArguments)
    {
        MapObject me = GetComponent<MapObject>();
        Vector2Int dir = GetMovementDirectionBasedOnRotation(me);
        Vector2Int endGridPos = me.GridPosition + dir;
        Vector2 endPos = Queries.GetRenderCoordinatesFromGridCell(endGridPos);

        // Kept in ActiveEvents until MovementCompleted removes it, so turn flow waits for the
        // slide.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        SearchArgs args = eventArguments as SearchArgs;
        // me.GridPosition is read inside the callback before ChangeMapObjectPosition runs, so it
        // still holds the starting cell.
        transform.DOMove(endPos, MovementLength).SetEase(AnimationEase).OnComplete(() => MovementCompleted(me, endGridPos, me.GridPosition, args.CreatureRef));

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(DiscoverSFX);
    }

    void MovementCompleted(MapObject me, Vector2Int endPos, Vector2Int startPos, Creature whoSearched)
    {
        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.ChangeMapObjectPosition(me, endPos);

        Vector2Int discoverGridPos = startPos;

        // Opening toward the local right checks the start cell; otherwise the cell one further
        // along the long axis is checked. Example: a wide bookcase at (4,2) moving left to (3,2)
        // checks (5,2).
        if (me.Size.y > me.Size.x)
        {
            if (!OpenTowardsTheLocalRight)
            {
                discoverGridPos.y += 1;
            }
        }
        else
        {
            if (!OpenTowardsTheLocalRight)
            {
                discoverGridPos.x += 1;
            }
        }

        bool discoveredSomething = false;

        // A door and a trigger on the same cell are both handled; either one counts as a
        // discovery.
        SecretDoor secretDoor = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<SecretDoor>(discoverGridPos);

        if (secretDoor != null)
        {
            secretDoor.OnDiscover();
            discoveredSomething = true;
        }

        RemoteTrigger trigger = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<RemoteTrigger>(discoverGridPos);

        if (trigger != null)
        {
            trigger.OnTrigger(whoSearched.AsMapObject);
            discoveredSomething = true;
        }

        if (!discoveredSomething)
        {
            MessageData messageData = new MessageData();
            messageData.TargetRef = transform;
            messageData.Message = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.NothingThere");

            SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);
        }

        // Leaving ActiveEvents only after the discoveries lets waiting systems resume.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    Vector2Int GetMovementDirectionBasedOnRotation(MapObject me)
    {
        Vector2Int dir = Vector2Int.zero;

        // Taller-than-wide footprints slide along y; all others, including square ones, slide
        // along x. The flag picks the positive or negative direction.
        if (me.Size.y > me.Size.x)
        {
            if (OpenTowardsTheLocalRight)
            {
                dir = new Vector2Int(0, 1);
            }
            else
            {
                dir = new Vector2Int(0, -1);
            }
        }
        else
        {
            if (OpenTowardsTheLocalRight)
            {
                dir = new Vector2Int(1, 0);
            }
            else
            {
                dir = new Vector2Int(-1, 0);
            }
        }

        return dir;
    }

    public enum State
    {
        None,
        Closed,
        Open
    }
}
