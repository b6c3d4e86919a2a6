/*
 * Grows an allied creature by one tile in each grid dimension for the rest of combat. VerifyCaRun
 * needs an ally at the target position and free neighbouring tiles. UseRoutine takes the
 * creature's map object off the map area, adds one to Size, scales and offsets its sprite root,
 * resizes the ground highlight, and inserts the object back, recording the creature in
 * TargetCreatureRefs. ExitCombat reverses each of these steps for every recorded creature.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_EnlargePower : BasePower
{
    public int ExtraActions = 1;
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;
    private List<Creature> TargetCreatureRefs = new List<Creature>();
    /// <summary>
    /// Local position given to SortedRoot while enlarged. ExitCombat sets the position to zero
    /// rather than restoring an earlier value.
    /// </summary>
    public Vector3 MagicValueOffset;
    /// <summary>
    /// Multiplies SortedRoot's current local scale. ExitCombat resets the scale to Vector3.one, so
    /// a ScaleSize of 1.5 on a scale of one gives 1.5 and the exit returns it to 1.
    /// </summary>
    public float ScaleSize;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        int badFunction = 0;


        if (HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition) == null)
        {
            // With no ally present, the free-space check below also fails, so BAD_NO_TARGET is
            // added twice.
            errors.Add(FunctionResultId.BAD_NO_TARGET);
        }

        // Stays false when target is null, because the && chain stops before any tile query.
        bool freespace = false;
        Creature target = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        // The three neighbouring tiles checked are taken from the target's grid position, and
        // each must be standable.
        if (target != null
            && Queries.CanCreatureStandOnTile(target.AsMapObject, target.AsMapObject.GridPosition + Queries.TopRight_orRIGHT, true)
            && Queries.CanCreatureStandOnTile(target.AsMapObject, target.AsMapObject.GridPosition + Queries.BottomRight_orBOTTOM, true)
            && Queries.CanCreatureStandOnTile(target.AsMapObject, target.AsMapObject.GridPosition + Queries.BottomLeft_orLEFT, true))
        {
            freespace = true;
        }
        if(!freespace)
        {
            errors.Add(FunctionResultId.BAD_NO_TARGET);
        }

        if (badFunction != 0)
        {
            errors.Add(FunctionResultId.FAILED_TILE_BLOCKED_BY_MAP_OBJECT);
        }
    }

    public override void Initialize()
    {
        // The exit handler is subscribed once at initialization rather than per use, so it only
        // acts on the creatures in TargetCreatureRefs.
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    private void ExitCombat(EventArguments args)
    {
        foreach (Creature target in TargetCreatureRefs)
        {
            // The object is removed before its Size changes and reinserted afterwards, the same
            // order UseRoutine uses.
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(target.AsMapObject);
            // Example: a Size of (2,2) from one drink returns to (1,1). A creature recorded twice
            // shrinks twice.
            target.AsMapObject.Size -= new Vector2Int(1, 1);

            target.GetComponent<CreaturePresentation>().SortedRoot.transform.localScale = Vector3.one;
            target.GetComponent<CreaturePresentation>().SortedRoot.transform.localPosition = Vector3.zero;
            // Only Size.x is passed, so the highlight follows the width alone.
            target.GetComponent<GlowColorManager>().SetGroundHighlightSize(target.AsMapObject.Size.x);

            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(target.AsMapObject);
        }
        // Clearing the list keeps a later ExitCombat from shrinking the creatures a second time.
        TargetCreatureRefs.Clear();
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;

        // The ally is resolved after the one-frame wait from args, not taken from validation.
        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
        TargetCreatureRefs.Add(TargetCreatureRef);


        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(TargetCreatureRef.AsMapObject);
        // Each drink adds (1,1); a Size of (1,1) becomes (2,2).
        TargetCreatureRef.AsMapObject.Size += new Vector2Int(1, 1);

        TargetCreatureRef.GetComponent<CreaturePresentation>().SortedRoot.transform.localScale *= ScaleSize;
        TargetCreatureRef.GetComponent<CreaturePresentation>().SortedRoot.transform.localPosition = MagicValueOffset;
        TargetCreatureRef.GetComponent<GlowColorManager>().SetGroundHighlightSize(TargetCreatureRef.AsMapObject.Size.x);

        SingletonMonoBehaviour<Map>.Instance.MapAreaRef.InsertMapObject(TargetCreatureRef.AsMapObject);


        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.transform.position + new Vector3(0f, -0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
