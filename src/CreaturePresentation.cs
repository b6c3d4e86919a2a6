/*
 * Presents a creature on the battle map: turn-order number, health text, sprite alpha, a health
 * bar that swells and shakes after damage or healing, and its left or right facing. Each Update
 * first shows or hides the turn-order indicator from the turn system's state, then runs the health
 * bar animation, then pushes health text and alpha. ShowDamage and ShowHeal restart the health
 * animation; LookAt picks a facing, and RotateByIndex mirrors the visuals around the centre of the
 * creature's footprint.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Rendering;

public class CreaturePresentation : MonoBehaviour
{
    #region Settings
    public GameObject GroundHighlight;
    public GameObject SortedRoot;
    public GameObject Base;
    public GameObject HealthBarRoot;
    public GameObject ArmorRoot;
    public GameObject MagicArmorRoot;

    public GameObject SkinVisualsRoot;
    public GameObject HealthText;
    public GameObject DamageReportRoot;
    public GameObject HealReportRoot;
    public GameObject RedHealth;
    public GameObject GreenHealth;
    #endregion

    #region Refs
    public Creature CreatureRef;
    #endregion

    #region Properties
    /// <summary>
    /// Alpha for the creature's sprites: BehindCharacterAlpha halved while the creature cannot be
    /// targeted directly, so 0.8 becomes 0.4.
    /// </summary>
    public float FinalAlpha
    {
        get
        {
            var lockedFactor = 1.0f;

            if (GetComponent<Creature>().IsInModifiedState(ModifiedStateId.CannotBeTargetedDirectly))
            {
                lockedFactor = 0.5f;
            }

            return BehindCharacterAlpha * lockedFactor;
        }
    }

    /// <summary>
    /// Set from outside; a value below 1 also hides the turn-order indicator during combat.
    /// </summary>
    public float BehindCharacterAlpha { get; set; } = 1.0f;

    /// <summary>
    /// BehindCharacterAlpha from the previous frame, so the indicator is shown again only on a
    /// frame where the alpha changes.
    /// </summary>
    private float LastBehindCharacterAlpha;

    /// <summary>
    /// Shake offset currently added to the health bar's local position, kept separately so it can
    /// be removed before the next offset is applied.
    /// </summary>
    private Vector3 HealthBarTrembleOffset;
    #endregion

    #region TurnOrderIndicator
    public GameObject TurnOrderIndicatorRef;

    public int BattleTurnOrderIndex { get; private set; }

    /// <summary>
    /// Stores the index and shows it on the indicator's first TMP_Text child.
    /// </summary>
    public void SetTurnOrder(int index)
    {
        BattleTurnOrderIndex = index;
        var text = TurnOrderIndicatorRef.GetComponentInChildren<TMP_Text>();
        text.text = index.ToString();    
    }
    #endregion

    #region Health Change Animation
    [Header("Health Change Animation")]
    public float HealthEffect_AmountReductionSpeed = 0.33f;
    public AnimationCurve HealthEffect_ReductionCurve;

    [Space]
    public float HealthEffect_MoveSpeed;
    public float HealthEffect_PositionTrembleSpeed;

    [Space]
    public float HealthEffect_ScaleSpeed = 10;
    public float HealthEffect_ScaleTrembleSpeed = 5;

    public Vector2 HealthEffect_MinMaxScale = new Vector2(1.35f, 2f);
    public Vector2 HealthEffect_MoveRange = new Vector2(0.5f, 0);

    [Header("Debug")]
    [Range(0, 1)] public float HealthEffect_Amount = 0;
    [Range(0, 1)] public float HealthEffect_AmountNormalized = 0;

    #endregion

    #region Methods

    private void Update()
    {
        // Video builds skip the indicator handling entirely.
        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance != null)
            {
                if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.State == CharacterTurnSystem.TurnBasedStateId.Combat)
                {
                    // fixes a visual bug where units would flash their turn a couple frames before doing their actual turn.
                    if (BehindCharacterAlpha < 1.0f || CreatureRef.PrimaryActions.Amount <= 0)
                    {
                        if (TurnOrderIndicatorRef.activeSelf == true)
                        {
                            TurnOrderIndicatorRef.SetActive(false);
                        }
                    }
                    else
                    {
                        // The indicator is shown again only on a frame where the alpha changed and
                        // no tween with the indicator's instance id is running; otherwise its
                        // visibility is left as it is.
                        if (BehindCharacterAlpha != LastBehindCharacterAlpha)
                        {
                            // reactivate the turn when going back to full view of the unit
                            if (TurnOrderIndicatorRef.activeSelf == false && DOTween.IsTweening(TurnOrderIndicatorRef.GetInstanceID()) == false)
                            {
                                TurnOrderIndicatorRef.SetActive(true);
                            }
                        }
                    }
                }
                else
                {
                    // Outside combat the indicator stays hidden.
                    if (TurnOrderIndicatorRef.activeSelf == true)
                    {
                        TurnOrderIndicatorRef.SetActive(false);
                    }
                }
            }
        }


        HandleHealthChangeAnimation();

        UpdateVisuals();

        LastBehindCharacterAlpha = BehindCharacterAlpha;
    }

    /// <summary>
    /// Drives the health bar swell and shake from HealthEffect_AmountNormalized. ShowDamage and
    /// ShowHeal set HealthEffect_Amount to 1; it then falls by HealthEffect_AmountReductionSpeed
    /// per second, about 3 seconds from 1 to 0 at 0.33, and keeps falling below 0, while the
    /// reduction curve maps it to the blend weight.
    /// </summary>
    private void HandleHealthChangeAnimation()
    {
        float baseValue = 1;
        float range = HealthEffect_MinMaxScale.y - HealthEffect_MinMaxScale.x;
        // With the default 1.35..2 range the ping-pong scale moves between 1.35 and 2; at weight 0
        // the target is the normal scale 1, at weight 1 the full pulsing scale.
        float PingPongScaleValue = Mathf.PingPong(Time.time * HealthEffect_ScaleTrembleSpeed, range) + HealthEffect_MinMaxScale.x;
        float targetScaleValue = Mathf.Lerp(baseValue, PingPongScaleValue, HealthEffect_AmountNormalized);
        HealthBarRoot.transform.localScale = Vector3.Lerp(HealthBarRoot.transform.localScale, targetScaleValue * Vector3.one, Time.deltaTime * HealthEffect_ScaleSpeed);

        Vector2 basePosValue = Vector2.zero;
        // With MoveRange.x 0.5 the sideways offset swings between -0.5 and 0.5; y is a fixed lift,
        // 0 by default.
        float xPingPongPosValue = Mathf.PingPong(Time.time * HealthEffect_PositionTrembleSpeed, HealthEffect_MoveRange.x * 2) - HealthEffect_MoveRange.x;

        var yPingPongPosValue = HealthEffect_MoveRange.y;
        Vector2 pingPongPosValue = new Vector2(xPingPongPosValue, yPingPongPosValue);
        Vector2 targetPosValue = Vector2.Lerp(basePosValue, pingPongPosValue, HealthEffect_AmountNormalized);
        // Subtracting last frame's offset recovers the untrembled position, so moves made by other
        // code are kept and offsets never accumulate.
        Vector3 healthBarBasePos = HealthBarRoot.transform.localPosition - HealthBarTrembleOffset;
        HealthBarTrembleOffset = Vector3.Lerp(HealthBarTrembleOffset, targetPosValue, Time.deltaTime * HealthEffect_MoveSpeed);
        HealthBarRoot.transform.localPosition = healthBarBasePos + HealthBarTrembleOffset;


        HealthEffect_Amount -= Time.deltaTime * HealthEffect_AmountReductionSpeed;
        HealthEffect_AmountNormalized = HealthEffect_ReductionCurve.Evaluate(HealthEffect_Amount);
    }

    /// <summary>
    /// Does nothing while the component is disabled; Update also calls it every frame.
    /// </summary>
    public void UpdateVisuals()
    {
        if (!enabled)
            return;

        HealthText.GetComponent<TextMeshPro>().text = CreatureRef.HealthRef.Amount.ToString();
        GetComponentInChildren<CreatureClothes>().SetSpritesAlpha(FinalAlpha);      
    }

    /// <summary>
    /// Shows the number with a "-" prefix and restarts the health bar animation at full strength;
    /// ShowHeal does the same with the heal report and "+".
    /// </summary>
    public void ShowDamage(int amount)
    {
        DamageReportRoot.GetComponent<DamageEffectAnimation>().Show(amount, "-");
        HealthEffect_Amount = 1;
    }

    public void ShowHeal(int amount)
    {
        HealReportRoot.GetComponent<DamageEffectAnimation>().Show(amount, "+");
        HealthEffect_Amount = 1;
    }

    /// <summary>
    /// Facing index last applied by RotateByIndex; LookAt uses 0 and 1.
    /// </summary>
    public int ActiveRotationIndex;
    #endregion

    /// <summary>
    /// Any change of index turns the clothes, base and health bar 180 degrees about the vertical
    /// axis through the middle of the creature's width and mirrors the health text so it stays
    /// readable; with only 0 and 1 in use, each change flips the facing. The same index does
    /// nothing.
    /// </summary>
    public void RotateByIndex(int index)
    {
        if (ActiveRotationIndex != index)
        {
            var cc = GetComponentInChildren<CreatureClothes>();
  
            var mo = GetComponent<MapObject>();
            Vector3 originalGridCoords = Queries.GetRenderCoordinatesFromGridCell(mo.GridPosition); //in terms of render coords
            // For a creature 3 cells wide, endPoint lies two grid widths right of the first cell
            // and middleRef one width right.
            var endPoint = originalGridCoords + Vector3.right * Queries.GridWidth * (mo.Size.x - 1);  //in terms of render coords
         
            var middleRef = Vector3.Lerp(originalGridCoords, endPoint, 0.5f); //in terms of render coords

            cc.transform.RotateAround(middleRef, Vector3.up, 180);

            Base.transform.RotateAround(middleRef, Vector3.up, 180);
            HealthBarRoot.transform.RotateAround(middleRef, Vector3.up, 180);
           
            var healthScaleTemp = HealthText.transform.localScale;
            healthScaleTemp.x *= -1;
            HealthText.transform.localScale = healthScaleTemp;
        }

        ActiveRotationIndex = index;
    }

    /// <summary>
    /// Faces the creature toward t by x alone; index 1 means turned from the sprites' initial
    /// direction, so a sprite drawn looking left turns when t is to its right.
    /// </summary>
    public void LookAt(Vector3 t)
    {
        var cc = GetComponentInChildren<CreatureClothes>();
        if (cc.IsInitiallyLookingLeft)
        {

            if (t.x > this.transform.position.x)
            {
                RotateByIndex(1);
            }
            else
            {
                RotateByIndex(0);
            }
        }
        else
        {
            if (t.x > this.transform.position.x)
            {
                RotateByIndex(0);
            }
            else
            {
                RotateByIndex(1);
            }
        }
    }

    /// <summary>
    /// Enabling the SortingGroup on the health bar's parent makes the bar sort as one unit;
    /// SetHealthBarDefault disables it again.
    /// </summary>
    public void SetHealthBarFront()
    {
        RedHealth.transform.parent.GetComponent<SortingGroup>().enabled = true;
    }

    public void SetHealthBarDefault()
    {
        RedHealth.transform.parent.GetComponent<SortingGroup>().enabled = false;
    }
}
