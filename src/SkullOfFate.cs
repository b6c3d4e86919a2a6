/*
 * Singleton skull that holds one trapped hero and later releases it. Activate hides the hero,
 * shows the portrait matching its clothes, plays sound and voice and focuses the camera. After one
 * second it gives the hero one primary action. OpenSkull, with sound and shake, or Escape later
 * runs Play, which clears the focus and portraits, respawns the hero and waits for its spawn
 * animation. Only the OpenSkull path first plays the cast animation and afterwards heals or
 * damages the hero by 1. Update makes the follow eyes track the cursor while idle and eases the
 * outline glow toward its target.
 */
using DG.Tweening;
using EPOOutline;
using System.Collections;
using Assets.SimpleLocalization.Scripts;
using Spine.Unity;
using UnityEngine;

public class SkullOfFate : SingletonMonoBehaviour<SkullOfFate>
{
    /// <summary>
    /// Outline alpha change per second; at 2, a full fade from 0 to 1 takes 0.5 s.
    /// </summary>
    public float GlowSpeed = 2f;
    public float FlickerSpeedWhileHeroIsTrapped = 2.5f;
    /// <summary>
    /// x is the lowest and y the highest outline alpha while the glow pulses.
    /// </summary>
    public Vector2 GlowIntensityRangeWhileHeroTrapped = new Vector2(0.45f, 1f);
    /// <summary>
    /// Each entry pairs a portrait object with a prefab whose GlobalAssetId is compared to the
    /// trapped hero's clothes.
    /// </summary>
    public HeroImageData[] ImageLinks;
    public GameObject ClosedSprite;
    public GameObject OpenSprite;
    public AudioClip[] HeroTrapSfx;
    public AudioClip[] OpenSkullSfx;
    public SpineAnimation SpineRef;
    public Outlinable OutlineRef;

    [System.Serializable]
    public class HeroImageData
    {
        public GameObject ImageRoot;
        public GameObject Prefab;
    }


    /// <summary>
    /// MaxDetectionRangeOfCursor is the distance from the midpoint of the eye pivots within which
    /// the follow eyes move.
    /// </summary>
    [Header("Eyes")]
    public float MaxDetectionRangeOfCursor;
    public Transform FollowEye_Left;
    public Transform FollowEye_LeftPivot;
    public Transform FollowEye_RightPivot;
    public Transform FollowEye_Right;
    /// <summary>
    /// Seconds between alternative idle animations, drawn anew each time.
    /// </summary>
    private static Vector2 MinMaxTimeToPlayAlternativeIdle = new Vector2(6f, 12f);

    [Header("Debug")]
    public bool AnimateSkullGlow = false;
    /// <summary>
    /// Null while the skull is empty; set in Activate and cleared at the end of Play, and OpenSkull
    /// checks it.
    /// </summary>
    public MapObject HeroTrappedInsideSkull { get; private set; } = null;
    public float TimeWhenHeroWasTrapped = 0f;
    /// <summary>
    /// Rebuilt at start and on each localization change.
    /// </summary>
    public string CachedLocalizedTooltip;

    /// <summary>
    /// Starts at 0, so the first idle frame plays the alternative idle at once.
    /// </summary>
    private float CountdownToAlternativeIdle;

    private void Start()
    {
        SpineRef.enabled = true;

        UpdateTooltipCachedLocal();
        LocalizationManager.OnLocalizationChanged += UpdateTooltipCachedLocal;
    }

    private void Update()
    {
        #region Eyes
        if (SpineRef.enabled == true)
        {
            // Look towards the cursor
            if (SpineRef.IsIdle())
            {
                // The countdown runs only while the skeleton is idle; at zero the spine eyeballs
                // become opaque, the follow eyes hide and a new delay of 6 to 12 s starts.
                CountdownToAlternativeIdle -= Time.deltaTime;
                if (CountdownToAlternativeIdle <= 0f)
                {
                    SpineRef.SpineRef.Skeleton.FindSlot("eyeball1").SetColor(Color.white);
                    SpineRef.SpineRef.Skeleton.FindSlot("eyeball2").SetColor(Color.white);
                    FollowEye_Left.gameObject.SetActive(false);
                    FollowEye_Right.gameObject.SetActive(false);

                    CountdownToAlternativeIdle = Random.Range(MinMaxTimeToPlayAlternativeIdle.x, MinMaxTimeToPlayAlternativeIdle.y);
                    SpineRef.PlayAlternativeIdle();
                }
                else
                {
                    // Hide regular eyes and swap with our follower eyes
                    SpineRef.SpineRef.Skeleton.FindSlot("eyeball1").SetColor(new Color(1f, 1f, 1f, 0f));
                    SpineRef.SpineRef.Skeleton.FindSlot("eyeball2").SetColor(new Color(1f, 1f, 1f, 0f));
                    FollowEye_Left.gameObject.SetActive(true);
                    FollowEye_Right.gameObject.SetActive(true);

                    // The eye target is the in-game gamepad cursor cell, else the camp hand
                    // indicator, else grid cell (10, 9); with a mouse it comes from the cursor
                    // ray.
                    Vector3 targetPosition = Vector3.zero;

                    if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                    {
                        if (SingletonMonoBehaviour<GameGamepadInput>.Instance)
                        {
                            targetPosition = Queries.GetRenderCoordinatesFromGridCell(SingletonMonoBehaviour<GameGamepadInput>.Instance.CursorGridPosition);
                        }
                        else if (SingletonMonoBehaviour<HeroCampGamepadInput>.Instance)
                        {
                            targetPosition = SingletonMonoBehaviour<HeroCampGamepadInput>.Instance.HandIndicator.position;
                        }
                        else
                        {
                            targetPosition = Queries.GetRenderCoordinatesFromGridCell(10, 9);
                        }
                    }
                    else
                    {
                        Ray ray = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(Input.mousePosition);
                        // Intersects the mouse ray with the z = 0 plane: origin z -10 and
                        // direction z 1 give t = 10, a point at z 0.
                        float t = -ray.origin.z / ray.direction.z;
                        targetPosition = ray.origin + ray.direction * t;
                    }

                    Vector3 middleOfEyes = Vector3.Lerp(FollowEye_LeftPivot.position, FollowEye_RightPivot.position, 0.5f);
                    // Out of range the eyes keep their last position; in range each eye sits 0.35
                    // units from its own pivot toward the target.
                    if (Vector3.Distance(targetPosition, middleOfEyes) < MaxDetectionRangeOfCursor)
                    {
                        float maxDistFromStart = 0.35f;
                        Vector3 direction = (targetPosition - FollowEye_LeftPivot.position).normalized;
                        FollowEye_Left.position = FollowEye_LeftPivot.position + direction * maxDistFromStart;

                        direction = (targetPosition - FollowEye_RightPivot.position).normalized;
                        FollowEye_Right.position = FollowEye_RightPivot.position + direction * maxDistFromStart;
                    }
                }
            }
            else // When the skelly plays another animation, toggle off the follow eyes and show the spine eyes
            {
                FollowEye_Left.gameObject.SetActive(false);
                FollowEye_Right.gameObject.SetActive(false);
            }
        }
        #endregion

        #region OUTLINE
        // Target alpha is 0 without glow, 1 during the cast-spell animation, and otherwise a
        // pulse: with the defaults 0.45 + PingPong(time x 2.5, 0.55) swings between 0.45 and 1,
        // each sweep taking 0.22 s.
        float colorAlpha = 0f;
        if (AnimateSkullGlow)
        {
            // A freshly enabled outline starts at alpha 0 so it fades in.
            if (OutlineRef.enabled == false)
            {
                OutlineRef.enabled = true;
                SetOutlineColorAlpha(0f);
            }

            if (SpineRef.IsPlayingCastSpell())
            {
                colorAlpha = 1f;
            }
            else
            {
                float minBrightness = GlowIntensityRangeWhileHeroTrapped.x;
                float range = GlowIntensityRangeWhileHeroTrapped.y - GlowIntensityRangeWhileHeroTrapped.x;
                colorAlpha = minBrightness + Mathf.PingPong(Time.time * FlickerSpeedWhileHeroIsTrapped, range);
            }
        }

        float curAlpha = Mathf.MoveTowards(OutlineRef.OutlineParameters.Color.a, colorAlpha, Time.deltaTime * GlowSpeed);
        // Once the glow is off and the alpha has nearly faded, the alpha is snapped to 0 and the
        // outline disabled; after that the alpha is written only while enabled.
        if (AnimateSkullGlow == false && curAlpha <= 0.01f)
        {
            curAlpha = 0f;
            SetOutlineColorAlpha(curAlpha);
            OutlineRef.enabled = false;
        }
        if (OutlineRef.enabled)
        {
            SetOutlineColorAlpha(curAlpha);
        }
        #endregion
    }

    protected override void OnDestroy()
    {
        // Removes the handler added in Start before the singleton's own teardown.
        LocalizationManager.OnLocalizationChanged -= UpdateTooltipCachedLocal;

        base.OnDestroy();
    }

    void UpdateTooltipCachedLocal()
    {
        // The tooltip takes one argument: a sprite tag for the A/Cross button on gamepad, or the
        // localized PC escape text.
        string localKey = "Tutorial.OnHoverTooltip.SkullOfFate";
        object[] arguments = null;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            arguments = new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) };
        }
        else
        {
            arguments = new object[] { LocalizationManager.Localize("Tutorial.OnHoverTooltip.PC.EscapeSkullOfFate") };
        }

        CachedLocalizedTooltip = LocalizationManager.Localize(localKey, arguments);
    }

    public void Activate(MapObject hero)
    {
        // This entry is released by DelayExit once the one-second delay has passed.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        TimeWhenHeroWasTrapped = Time.time;
        AnimateSkullGlow = true;
        hero.gameObject.SetActive(false);
        HeroTrappedInsideSkull = hero;

        // Inactive children are included because the hero was just deactivated.
        CreatureClothes clothes = hero.GetComponentInChildren<CreatureClothes>(true);
        GlobalAssetId assetId = clothes.GetComponent<GlobalAssetId>();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(HeroTrapSfx, 0.0f);

        SingletonMonoBehaviour<WizardVoice>.Instance.Play(clothes.NameInSentenceVO);
        // The roll line is given the first name clip's length plus 1 as its second argument;
        // NameInSentenceVO needs at least one clip.
        SingletonMonoBehaviour<WizardVoice>.Instance.Play(SingletonMonoBehaviour<WizardVoice>.Instance.RollSkullFate, clothes.NameInSentenceVO[0].length + 1);

        SingletonMonoBehaviour<CameraManagement>.Instance.ToggleFocusOnSkullOfFate(true, Queries.GetRenderCoordinatesFromGridCell(hero.GridPosition));

        // Only the first matching portrait is shown, fading from alpha 0 to 1 over 0.2 s; with no
        // match none appears.
        for (int i = 0; i < ImageLinks.Length; i++)
        {
            if (ImageLinks[i].Prefab.GetComponent<GlobalAssetId>().Id == assetId.Id)
            {
                ImageLinks[i].ImageRoot.SetActive(true);
                SpriteRenderer rend = ImageLinks[i].ImageRoot.GetComponent<SpriteRenderer>();
                rend.color = new Color(1f, 1f, 1f, 0f);
                Color targetColor = new Color(1f, 1f, 1f, 1f);
                rend.DOColor(targetColor, 0.2f).SetEase(Ease.OutSine);
                break;
            }
        }

        StartCoroutine(DelayExit(1));
    }

    IEnumerator DelayExit(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The hero gets exactly one primary action before the skull leaves ActiveEvents.
        HeroTrappedInsideSkull.GetComponent<Creature>().PrimaryActions.Set(1);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }


    public void OpenSkull()
    {
        if (HeroTrappedInsideSkull == null)
        {
            Debug.Log("why is there no hero inside here?");
            return;
        }

        // This entry is released at the end of Play.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSkullSfx);
        if (SingletonMonoBehaviour<VisualEffectsManagement>.Instance != null)
        {
            SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("Shake1", Vector2.zero);
        }

        StartCoroutine(Play());
    }

    /// <summary>
    /// Escape skips the sound, shake, cast animation, portrait fade and the heal-or-damage roll.
    /// </summary>
    public void Escape()
    {
        StartCoroutine(Play(isEscape: true));
    }

    IEnumerator Play(bool isEscape = false)
    {
        // Eject cutscene
        if (isEscape == false)
        {
            // On the open path the cast animation runs for 1 s, the portrait fades out over 0.2 s,
            // and then there is a further 0.18 s wait.
            SpineRef.PlayCastSpell();
            yield return new WaitForSeconds(1f);

            // Fade out the hero image
            float extraDelayForFillerVoice = 0.18f;
            for (int i = 0; i < ImageLinks.Length; i++)
            {
                if (ImageLinks[i].ImageRoot.activeSelf)
                {
                    SpriteRenderer rend = ImageLinks[i].ImageRoot.GetComponent<SpriteRenderer>();
                    Color targetColor = new Color(1f, 1f, 1f, 0f);
                    rend.DOColor(targetColor, 0.2f).SetEase(Ease.InSine);
                }
            }

            yield return new WaitForSeconds(extraDelayForFillerVoice);
        }

        SingletonMonoBehaviour<CameraManagement>.Instance.ToggleFocusOnSkullOfFate(false);
        for (int i = 0; i < ImageLinks.Length; i++)
        {
            if (ImageLinks[i].ImageRoot.activeSelf)
            {
                ImageLinks[i].ImageRoot.SetActive(false);
            }
        }
        AnimateSkullGlow = false;

        // Spawn the hero
        HeroTrappedInsideSkull.gameObject.SetActive(true);
        CreatureAnimations anims = HeroTrappedInsideSkull.GetComponent<CreatureAnimations>();
        anims.SpawnFall();
        // Waits until the spawn animation leaves ActiveEvents before any heal or damage.
        while (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Contains(anims))
        {
            yield return null;
        }

        // Eject heal or damage
        if (isEscape == false)
        {
            // A random bool chooses between healing 1 and taking 1 Stun damage credited to the
            // Monsters team.
            bool heal = RNG.NextBool();
            if (heal)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.HealSingle);
                HeroTrappedInsideSkull.GetComponent<Health>().ReceiveHealSource(1);
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.ReceiveSingleDamage);
                HeroTrappedInsideSkull.GetComponent<Health>().ReceiveDamageSource(null, 1, null, DamageId.Stun, CreatureTeamId.Monsters);
            }
            yield return new WaitForSeconds(0.2f);
        }

        // Drain all actions
        HeroTrappedInsideSkull.GetComponent<Creature>().PrimaryActions.SetToZero();

        // Clearing the reference empties the skull for the next Activate and makes further
        // OpenSkull calls only log.
        HeroTrappedInsideSkull = null;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Color is a struct, so it is copied, changed and written back for the change to take effect.
    /// </summary>
    private void SetOutlineColorAlpha(float alpha)
    {
        Color current = OutlineRef.OutlineParameters.Color;
        current.a = alpha;
        OutlineRef.OutlineParameters.Color = current;
    }
}
