/*
 * Sends a tornado cell by cell in a straight line from the caster, or from `UseFromPosition`,
 * toward the target and beyond. `UseRoutine` adds itself to `ActiveEvents`, damages the first cell
 * and sets `IsUpdating`. `Update` then moves the effect and advances one cell each time `Timer`
 * runs out. It stops at a door or at a cell without explored, unblocked floor, which also releases
 * the event. Each creature is damaged at most once per cast, and small survivors lose their
 * remaining actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Wizard_TornadoPower : BasePower
{
    public GameObject TornadoEffectPrefab;
    GameObject TornadoEffectInstance;

    Vector2Int MovementDirection;
    Vector2Int CurrentTornadoPosition;

    public float TornadoTravelSpeed;

    public AudioSource SFX;
    
    
    bool IsUpdating;
    
    /// <summary>
    /// Counts down from 1 to 0 for each cell, so `TornadoTravelSpeed` is cells per second, e.g.
    /// speed 4 takes 0.25 seconds per cell.
    /// </summary>
    float Timer = 1;
    public int MaxSizeItStuns;
    
    /// <summary>
    /// Stops one creature being hit twice in a cast, e.g. when it spans several cells along the
    /// path.
    /// </summary>
    List<Creature> AlreadyDamaged = new List<Creature>();
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        // Casting from the target cell itself would give no direction of travel.
        if (args.UseFromPosition != null && args.UseFromPosition.Value == args.TargetPosition)
        {
            errors.Add(FunctionResultId.NOT_APPLICABLE_TARGET_SIZE_MISMATCH);
        }
    }
    
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText,
            GetComponent<Damage>().GetTooltipFormat());
    }

    public override void Initialize()
    {
        
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        
        yield return null;
        AlreadyDamaged.Clear();
        
        TornadoEffectInstance = VisualEffectsManagement.Instance.PlayEffect(TornadoEffectPrefab, Queries.GetRenderCoordinatesFromGridCell(args.TargetPosition));

        
        Vector2Int useFrom = args.Caster.GridPosition;
        if (args.UseFromPosition != null)
        {
            useFrom = args.UseFromPosition.Value;
        }
        
        
        MovementDirection = Queries.GetDirection(useFrom, args.TargetPosition);
        // hit the first target already
        CurrentTornadoPosition = useFrom + MovementDirection;
        DealDamageOnTile(CurrentTornadoPosition);


        IsUpdating = true;
    }

    private void Update()
    {
        float baseVol = GameSettings.Instance.Options.Audio.SoundVolume;
        float targetVol = IsUpdating ? baseVol : 0;
        // The sound fades toward the settings volume while moving and toward silence otherwise, at
        // 3 volume units per second.
        SFX.volume = Mathf.MoveTowards(SFX.volume, targetVol, Time.deltaTime * 3);
        
        if (IsUpdating)
        {
            // Visuals
            Vector3 renderCoordinatesStart = Queries.GetRenderCoordinatesFromGridCell(CurrentTornadoPosition);
            Vector3 renderCoordinatesEnd = Queries.GetRenderCoordinatesFromGridCell(CurrentTornadoPosition + MovementDirection);
            // `1-Timer` is the progress through the current cell: a full timer places the effect
            // on `CurrentTornadoPosition`, and an empty one places it on the next cell.
            Vector3 newPosition = Vector3.Lerp(renderCoordinatesStart, renderCoordinatesEnd, 1-Timer);

            TornadoEffectInstance.transform.localPosition = newPosition;
            
            // Move timer
            Timer -= Time.deltaTime * TornadoTravelSpeed;
            
            // Move the tornado
            if (Timer <= 0)
            {
                CurrentTornadoPosition += MovementDirection;
                
                // Hit wall
                if (Map.Instance.MapAreaRef.TileAt<Door>(CurrentTornadoPosition, true) != null || !Map.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(CurrentTornadoPosition))
                {
                    CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
                    TornadoEffectInstance.GetComponent<IVisualEffect>().Stop();
                    TornadoEffectInstance = null;
                    IsUpdating = false;
                    return;
                }
                
                // Carries the overshoot into the next cell, e.g. a timer of -0.1 becomes 0.9, so
                // the speed does not drift with frame time.
                Timer = 1 + Timer;
                DealDamageOnTile(CurrentTornadoPosition);
            }
        }
    }

    void DealDamageOnTile(Vector2Int position)
    {
        Creature creatureToHit = Queries.HasCreatureInTargetPosition(position);
        if (creatureToHit != null && creatureToHit.CanBeTargetedIndirectly() && AlreadyDamaged.Contains(creatureToHit) == false)
        {
            AlreadyDamaged.Add(creatureToHit);
            creatureToHit.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);

            // Only survivors no wider than `MaxSizeItStuns` lose their actions.
            // `ApplyHighlights(false)` then refreshes their glow, which turns to the disabled
            // colour now that no actions remain.
            if (creatureToHit.GetComponent<Health>().IsDead == false && creatureToHit.AsMapObject.Size.x <= MaxSizeItStuns)
            {
                creatureToHit.PrimaryActions.SetToZero();
                creatureToHit.GetComponent<GlowColorManager>().ApplyHighlights(false);
            }
            
        }
    }
}
