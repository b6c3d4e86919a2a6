/*
 * Drives the glow sprites and ground-highlight tint of a creature. `ApplyHighlights` picks a color
 * state from the owner, the remaining actions and whether this is the active creature, then writes
 * that color to every ground-highlight child. It also stores the state in `Id` and sets
 * `IsVisible`. Each frame, `Update` shows or hides the glow objects from the visibility flags and
 * pulses an alpha between 0.6 and 1.2 times the state color's alpha. It applies that alpha to the
 * glow sprites and the ground highlight. `Start` caches the ground colors used to restore alpha
 * and fetches the glow objects through `GrabSprites`.
 */
using UnityEngine;

public class GlowColorManager : MonoBehaviour
{
    /// <summary>
    /// `Update` has no color case for `None` or `AsPassable`, so both of these show as white.
    /// </summary>
    public enum GlowColorStateId
    {
        None = 0,
        Golden = 1,
        Enemy = 2,
        Ally = 3,
        Active = 4,
        Disabled = 5,
        NextMonster = 6,
        AsPassable = 7,
    }

    public Color Golden;
    public Color Enemy;
    public Color Ally;
    public Color Active;
    public Color NextMonster;
    public Color Disabled;


    /// <summary>
    /// Selects the color `Update` uses each frame; `ApplyHighlights` writes it.
    /// </summary>
    public GlowColorStateId Id = GlowColorStateId.None;

    /// <summary>
    /// Runtime-only flags, not saved with the component; together they decide in `Update` whether
    /// the glow objects are shown.
    /// </summary>
    [System.NonSerialized]
    public bool IsBlockingBehind;
    
    [System.NonSerialized]
    public bool IsSparksVisible;
    
    [System.NonSerialized]
    public bool IsCursorHighlighted;
    
    [System.NonSerialized]
    public bool IsVisible;

    public float AlphaPulseSpeed = 2.0f;
    bool IsAlphaGoingTowardsMax = true;
    public float MaxAlphaAtHighlight;
    public float MinAlphaAtHighlight;

    /// <summary>
    /// Starts at 0, so a fresh glow first ramps up from transparent to the pulse maximum.
    /// </summary>
    float CurrentAlpha;

    /// <summary>
    /// Only the alpha of these saved colors is used, to restore the ground highlight when the
    /// creature is not visible.
    /// </summary>
    Color SavedGroundHighlightBorderColor;
    Color SavedGroundHighlightSquareColor;
    
    SpriteRenderer[] sprites;
    GameObject[] glowEffects;
    void Awake()
    {
    }

    void Start()
    {
        GameObject rootGround = GetComponent<CreaturePresentation>().GroundHighlight;
        // The border renderer is the first child of the ground root and the square is that child's
        // first child; both colors are read before `Update` starts changing them.
        SavedGroundHighlightBorderColor = rootGround.transform.GetChild(0).GetComponent<SpriteRenderer>().color;
        SavedGroundHighlightSquareColor = rootGround.transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().color;
        
        GrabSprites();
        
        HideNow();
    }

    public void GrabSprites()
    {
        // Both arrays come from the first `CreatureClothes` found under this object; calling this
        // again refreshes the references.
        sprites = GetComponentInChildren<CreatureClothes>().GlowSprites;
        glowEffects = GetComponentInChildren<CreatureClothes>().GlowEffects;
    }

    public void HideNow()
    {
        if (sprites != null)
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                // Only active objects are switched off, so repeated calls each frame do not
                // re-send `SetActive` for objects already hidden.
                if (sprites[i].gameObject.activeSelf)
                {
                    sprites[i].gameObject.SetActive(false);
                }
            }
        }
        
        if (glowEffects != null)
        {
            for (int i = 0; i < glowEffects.Length; i++)
            {
                if (glowEffects[i].activeSelf)
                {
                    glowEffects[i].gameObject.SetActive(false);
                }
            }
        }
    }

    void Update()
    {
        
        // With no glow sprites and no glow effects, the whole frame is skipped, including the
        // ground-highlight alpha below.
        if (sprites == null || sprites.Length == 0)
        {
            if (glowEffects == null || glowEffects.Length == 0)
            {
                return;
            }
        }

        // Glow is shown when the creature is marked visible or hovered, unless it is blocking
        // behind; the spark effects follow `IsSparksVisible` instead of staying on.
        if (IsVisible || IsCursorHighlighted)
        {
            if (IsBlockingBehind == false)
            {
                if (sprites != null)
                {
                    for (int i = 0; i < sprites.Length; i++)
                    {
                        if (!sprites[i].gameObject.activeSelf)
                        {
                            sprites[i].gameObject.SetActive(true);
                        }
                    }
                }

                if (glowEffects != null)
                {
                    for (int i = 0; i < glowEffects.Length; i++)
                    {
                        glowEffects[i].gameObject.SetActive(IsSparksVisible);
                    }
                }
            }
            else
            {
                HideNow();
            }
        }
        else
        {
            HideNow();
        }
        

        // White is the fallback for states with no case below.
        Color colorToHave = Color.white;
        switch (Id)
        {
            case GlowColorStateId.Golden:
                colorToHave = Golden;
                break;
            case GlowColorStateId.Enemy:
                colorToHave = Enemy;
                break;

            case GlowColorStateId.Ally:
                colorToHave = Ally;
                break;

            case GlowColorStateId.Active:
                colorToHave = Active;
                break;

            case GlowColorStateId.Disabled:
                colorToHave = Disabled;
                break;

            case GlowColorStateId.NextMonster:
                colorToHave = NextMonster;
                break;
        }

        // Example: a state color alpha of 0.5 gives a range of 0.3 to 0.6; with `AlphaPulseSpeed`
        // 2, each half of the pulse takes 0.15 seconds.
        float maxAlpha = colorToHave.a * 1.2f;
        float minAlpha = colorToHave.a * 0.6f;
        float alphaChangeSpeed = AlphaPulseSpeed;
        if (IsAlphaGoingTowardsMax)
        {
            CurrentAlpha += (Time.deltaTime * alphaChangeSpeed);
            if (CurrentAlpha >= maxAlpha)
            {
                CurrentAlpha = maxAlpha;
                IsAlphaGoingTowardsMax = false;
            }
        }
        else
        {
            CurrentAlpha -= (Time.deltaTime * alphaChangeSpeed);
            if (CurrentAlpha <= minAlpha)
            {
                CurrentAlpha = minAlpha;
                IsAlphaGoingTowardsMax = true;
            }
        }

        // `Disabled` holds the alpha at the maximum every frame, so it does not visibly pulse.
        if (Id == GlowColorStateId.Disabled)
        {
            CurrentAlpha = maxAlpha;
        }

        float resultAlpha = CurrentAlpha;
        // Hovering brightens by 60%, e.g. a pulse value of 0.5 becomes 0.8.
        if (IsCursorHighlighted)
        {
            resultAlpha = resultAlpha * 1.6f;
        }

        Color colorToHaveWithAlpha = new Color(colorToHave.r, colorToHave.g, colorToHave.b, resultAlpha);
        if (sprites != null)
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = colorToHaveWithAlpha;
            }
        }


        // Every ground child is updated, whether or not `SetGroundHighlightSize` made it active.
        // Each child is assumed to have its own first child with a `SpriteRenderer`. A visible
        // creature's ground pulses with the glow; otherwise the alpha saved from the first child
        // at `Start` is restored on all of them.
        GameObject rootGround = GetComponent<CreaturePresentation>().GroundHighlight;
        for (int i = 0; i < rootGround.transform.childCount; i++)
        {
            Color squareColor = rootGround.transform.GetChild(i).transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            Color borderColor = rootGround.transform.GetChild(i).GetComponent<SpriteRenderer>().color;

            if (IsVisible)
            {
                squareColor.a = resultAlpha;
                borderColor.a = resultAlpha;
            }
            else
            {
                squareColor.a = SavedGroundHighlightSquareColor.a;
                borderColor.a = SavedGroundHighlightBorderColor.a;
            }
            
            rootGround.transform.GetChild(i).transform.GetChild(0).GetComponent<SpriteRenderer>().color = squareColor;
            rootGround.transform.GetChild(i).GetComponent<SpriteRenderer>().color = borderColor;
        }
        
    }


    /// <summary>
    /// Shows only the ground child matching the footprint: size 1 activates child 0, 2 activates
    /// child 1 and 3 activates child 2. Any other size leaves every child hidden.
    /// </summary>
    public void SetGroundHighlightSize(int size)
    {
        GameObject rootGround = GetComponent<Creature>().GetComponent<CreaturePresentation>().GroundHighlight;

        for (int i = 0; i < rootGround.transform.childCount; i++)
        {
            rootGround.transform.GetChild(i).gameObject.SetActive(false);
        }

        if (size == 1)
        {
            rootGround.transform.GetChild(0).gameObject.SetActive(true);
            return;
        }

        if (size == 2)
        {
            rootGround.transform.GetChild(1).gameObject.SetActive(true);
            return;
        }

        if (size == 3)
        {
            rootGround.transform.GetChild(2).gameObject.SetActive(true);
        }
    }
    
    
    /// <summary>
    /// The color choice is layered, with later checks overriding earlier ones. An owner of
    /// `ComputerDungeonMaster` gives `Enemy`, while anything else, including no owner, gives
    /// `Ally`. No actions left gives `Disabled`, and the active creature gets `NextMonster` or
    /// `Active` by owner. Only the active creature is made visible; every other call clears
    /// `IsVisible`.
    /// </summary>
    public void ApplyHighlights(bool isActiveCreture)
    {
        MapObject obj = GetComponent<MapObject>();
        Creature creature = GetComponent<Creature>();

        GlowColorManager glowManager = this;
        GameObject rootGround = creature.GetComponent<CreaturePresentation>().GroundHighlight;
        GlowColorStateId colorId = GlowColorStateId.None;

        glowManager.IsVisible = false;
        Color colorToApply = Color.white;

        // Read before any recolouring, so the current alpha of the first ground child can be kept.
        float prevAlpha = rootGround.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a;
        if (creature.PlayerOwnerRef != null && creature.PlayerOwnerRef.Id == PlayerId.ComputerDungeonMaster)
        {
            colorToApply = glowManager.Enemy;
            colorId = GlowColorStateId.Enemy;
        }
        else
        {
            colorToApply = glowManager.Ally;
            colorId = GlowColorStateId.Ally;
        }
        
        if (creature.PrimaryActions.HasActionsLeft == false)
        {
            colorToApply = glowManager.Disabled;
            colorId = GlowColorStateId.Disabled;
        }

        if (isActiveCreture)
        {
            if (creature.PlayerOwnerRef != null && creature.PlayerOwnerRef.Id == PlayerId.ComputerDungeonMaster)
            {
                colorToApply = glowManager.NextMonster;
                colorId = GlowColorStateId.NextMonster;
            }
            else
            {
                colorToApply = glowManager.Active;
                colorId = GlowColorStateId.Active;
            }
            
            creature.GetComponent<GlowColorManager>().IsVisible = true;
        }

        // Keeping the previous alpha stops a change of tint from making the ground highlight jump
        // in opacity.
        colorToApply.a = prevAlpha;
        
        for (int i = 0; i < creature.GetComponent<CreaturePresentation>().GroundHighlight.transform.childCount; i++)
        {
            creature.GetComponent<CreaturePresentation>().GroundHighlight.transform.GetChild(i).GetComponent<SpriteRenderer>().color = colorToApply;
            creature.GetComponent<CreaturePresentation>().GroundHighlight.transform.GetChild(i).transform.GetChild(0).GetComponent<SpriteRenderer>().color = colorToApply;
        }
        
        // Uses the footprint width only, e.g. a creature 2 cells wide shows ground child 1.
        SetGroundHighlightSize(obj.Size.x);
        creature.GetComponent<GlowColorManager>().Id = colorId;
    }
}
