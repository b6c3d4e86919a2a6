/*
 * Opens a portcullis door when a creature interacts with it, or plays a jammed animation if its
 * stored IsStuck flag is true. OpenRoutine keeps the door in the turn system's ActiveEvents while
 * either animation runs. Portcullis sprites shrink vertically, or horizontally while sliding
 * between per-rotation local positions. A real opening unsubscribes from interaction, then after
 * 0.2 s stops the door blocking vision and paths, reveals its cell, removes it from the map area
 * and reveals any exit arrow tile on the same cell.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using UnityEngine;

public class Door : MonoBehaviour
{
    public Transform[] Portcullises;

    public AudioClip[] OpenSfx;
    
    public AnimationCurve Ease_SinOut;
    public AnimationCurve Ease_OutBounce;
    
    [Header("Horizontal Opening Animation Settings")]
    public bool UseHorizontalOpenningAnim;
    public Vector2[] StartLocalPositions;
    public Vector2[] EndLocalPositions;

    [Header("Debug")]
    public bool IsPlayingStuckAnimation;
    
    /// <summary>
    /// OpenRoutine treats a null result, with no stored value, the same as false.
    /// </summary>
    public bool? IsStuck
    {
        get
        {
            return GetComponent<MapObjectProperties>().GetData_Bool(MapData.StoredPropertyId.IsStuck_Bool);
        }
    }
    
    /// <summary>
    /// Indexed by the active rotation, so StartLocalPositions and EndLocalPositions need an entry
    /// for every rotation index used.
    /// </summary>
    private Vector2 StartLocalPos
    {
        get
        {
            return StartLocalPositions[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }

    private Vector2 EndLocalPos
    {
        get
        {
            return EndLocalPositions[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }
    
    private void Awake()
    {
        SubscribeToInteraction();
    }

    /// <summary>
    /// Each call adds another handler, so calling it again after Awake would make one interaction
    /// run Open twice.
    /// </summary>
    public void SubscribeToInteraction()
    {
        GetComponent<InteractableMapObject>().OnInteract += Open;
    }

    public void Open(Creature creature)
    {
        StartCoroutine(OpenRoutine(creature));
    }
    
    /// <summary>
    /// While this door is in ActiveEvents the turn system treats an event as running. Every exit
    /// path below removes it.
    /// </summary>
    public IEnumerator OpenRoutine(Creature creature)
    {
        bool? stuck = IsStuck;
        if (stuck != null && stuck.Value)
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
            
            foreach (Transform port in Portcullises)
            {
                // The first active portcullis plays the jam and the routine ends there. If none
                // qualifies because none is active or a jam is already playing, the loop falls
                // through and the door leaves ActiveEvents without animating.
                if (port.gameObject.activeInHierarchy
                    && IsPlayingStuckAnimation == false)
                {
                    IsPlayingStuckAnimation = true;
                    
                    SpriteRenderer sr = port.GetComponent<SpriteRenderer>();
                    Vector2 originalSize = sr.size;
                    Vector2 closingSize = originalSize;
                    // The jam shrinks the sprite to 75% height over 0.2 s, e.g. height 2 goes to
                    // 1.5, then bounces back to the original size over 0.4 s. The horizontal
                    // variant uses width instead.
                    closingSize.y = originalSize.y * 0.75f;
                    float raiseDuration = 0.2f;
                    
                    if (UseHorizontalOpenningAnim)
                    {
                        closingSize = originalSize;
                        closingSize.x = originalSize.x * 0.75f;
                        // Moves a quarter of the way from the start position toward the end
                        // position while the width goes to 75%.
                        Vector2 middleLocalPos = Vector2.Lerp(StartLocalPos, EndLocalPos, 0.25f);
                        port.DOLocalMove(middleLocalPos, raiseDuration)
                            .SetEase(Ease_SinOut);
                    }
                    yield return StartCoroutine(AnimateSpriteRendererSize(sr, closingSize, raiseDuration, Ease_SinOut));

                    // let creature know it is stuck
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.DoorJammed);
                    MessageData messageData = new MessageData(LocalizationManager.Localize("CharacterSpeech.IsStuck"), creature.transform);
                    SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);

                    // re open
                    float bounceDuration = 0.4f;
                    if (UseHorizontalOpenningAnim)
                    {
                        Vector2 endLocalPos = StartLocalPos;
                        // The slide back uses raiseDuration (0.2 s) while the size bounce below
                        // takes 0.4 s.
                        port.DOLocalMove(endLocalPos, raiseDuration)
                            .SetEase(Ease_OutBounce);
                    }
                    yield return StartCoroutine(AnimateSpriteRendererSize(sr, originalSize, bounceDuration, Ease_OutBounce));

                    IsPlayingStuckAnimation = false;
                    SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
                    
                    yield break;    
                }
            }

            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
            yield break;
        }
        
        //tell map door is open, it can now be seen, blocked from being dropped, etc...
        GetComponent<InteractableMapObject>().OnInteract -= Open;

        // Open is already unsubscribed, so later interactions do nothing, and the door stays
        // registered as an active event until the last frame of this routine.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSfx);
        
        foreach (Transform port in Portcullises)
        {
            if (port.gameObject.activeInHierarchy
                && IsPlayingStuckAnimation == false)
            {
                float animationDuration = 0.7f;
                SpriteRenderer sr = port.GetComponent<SpriteRenderer>();
                Vector2 targetSize = sr.size;
                targetSize.y = 0;
                
                if (UseHorizontalOpenningAnim)
                {
                    targetSize = sr.size;
                    targetSize.x = 0;
                    
                    Vector2 endLocalPos = EndLocalPos;
                    
                    port.DOLocalMove(endLocalPos, animationDuration)
                        .SetEase(Ease_SinOut);
                }
                
                // Size animations run without being awaited; only 0.2 s of their 0.7 s passes
                // before the cell is unblocked below.
                StartCoroutine(AnimateSpriteRendererSize(sr, targetSize, animationDuration, Ease_SinOut));
            }
        }

        yield return new WaitForSeconds(0.2f);
        
        //immediate
        {
            GetComponent<MapObject>().IsVisionBlocker = false;
            GetComponent<MapObject>().IsPathBlocker = PathBlockingType.None;
            GetComponent<MapObjectAnimations>().MoveUpFade();
        
            // The cell's visibility is reset before Reveal is called with a list holding only that
            // cell.
            List<Vector2Int> needToBeRevealed = new List<Vector2Int>();
            needToBeRevealed.Add(GetComponent<MapObject>().GridPosition);
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.ResetVisibilityForPoint(GetComponent<MapObject>().GridPosition);
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Reveal(needToBeRevealed);
            
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.RemoveMapObject(GetComponent<MapObject>());
            
            ExitArrowTile arrowTile = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<ExitArrowTile>(GetComponent<MapObject>().GridPosition);
            if (arrowTile)
            {
                arrowTile.RevealNow();
            }
        }
        
        yield return null;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Lerps the size each frame by the curve's value at elapsed/duration, then sets targetSize
    /// exactly after the loop in case the last frame stopped short. A duration of 0 or less skips
    /// the loop and sets targetSize at once.
    /// </summary>
    public static IEnumerator AnimateSpriteRendererSize(SpriteRenderer sr, Vector2 targetSize, float duration, AnimationCurve progressCurve)
    {
        Vector2 startingSize = sr.size;
        float timePassed = 0;
        while (timePassed < duration)
        {
            float progress = progressCurve.Evaluate(timePassed / duration);
            sr.size = Vector2.Lerp(startingSize, targetSize, progress);
            timePassed += Time.deltaTime;
            yield return null;
        }

        sr.size = targetSize;
    }
}
