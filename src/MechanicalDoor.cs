/*
 * Runs a lever-driven portcullis door that a creature can pass only once it is no longer stuck. A
 * lever's TriggerAction toggles IsStuck and moves the visible portcullis between shut and
 * half-open. The interaction hook Open either reports that the door needs a mechanism or raises
 * the door fully and removes its blocking from the map. UseSpikeAnimation chooses between two
 * visual forms: per-spike shader offsets tweened with DOTween, or a resized SpriteRenderer. Both
 * forms share AnimationRoutine, and each timed change holds the door in CharacterTurnSystem's
 * ActiveEvents until the motion ends.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using UnityEngine;
using DG.Tweening;

public class MechanicalDoor : TriggerByLever{
    [Header("Debug")]
    public bool IsStuck = true;
    private Transform portcullis {
        get {
            // Picks the portcullis whose index matches the MapObjectRotation's
            // ActiveRotationIndex, so Portcullises must be ordered by rotation index. The lookup
            // runs again on every access, so it follows rotation changes.
            return Portcullises[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }
    public Transform[] Portcullises;
    public AudioClip[] OpenSfx;
    public AudioClip[] HalfOpenSfx;
    public bool UseSpikeAnimation;
    public float TargetHeightForHalfOpen = 0.26f;
    public Vector2 Shutdown_SpriteRendSize;
    public Vector2 HalfOpen_SpriteRendSize;
    public Vector2 Raised_SpriteRendSize;
    public AnimationCurve Ease_SinOut;
    public AnimationCurve Ease_SinInOut;
    private int propertyShaderID;

    private Coroutine AnimationRoutine = null;

    private void Awake() {
        // A stored IsStuck value from the map properties overrides the inspector default, and a
        // null result keeps the default.
        bool? stuck = GetComponent<MapObjectProperties>().GetData_Bool(MapData.StoredPropertyId.IsStuck_Bool);
        if (stuck != null) {
            IsStuck = stuck.Value;
        }
        SubscribeToInteraction();

        if (UseSpikeAnimation) {
            foreach (var portcullisSubject in Portcullises) {
                for (int i = 0; i < portcullisSubject.childCount; i++) {
                    SpriteRenderer sr = portcullisSubject.GetChild(i).GetComponent<SpriteRenderer>();
                    var existingMaterial = sr.material;
                    // Each spike gets its own Material, so setting _OffsetUvY on one spike does
                    // not move the others that shared the original.
                    sr.material = new Material(existingMaterial);
                }
            }
            propertyShaderID = Shader.PropertyToID("_OffsetUvY");
        }
    }

    public void SubscribeToInteraction() {
        GetComponent<InteractableMapObject>().OnInteract += Open;
    }
    public override void TriggerAction(EventArguments sourceArgs) {
        IsStuck = !IsStuck;
        // The change is animated only when the door's parent sits at the active map area's sibling
        // index and the door is active in the hierarchy. Otherwise the new state is applied
        // instantly.
        bool firstTrigger = transform.parent.GetSiblingIndex() == Map.Instance.ActiveMapAreaIndex && gameObject.activeInHierarchy;
        if (UseSpikeAnimation) {
            // An offset of 0 is the fully lowered spike. The half-open height is
            // TargetHeightForHalfOpen, 0.26 by default, which is below the 0.57 that Open uses
            // when it raises the door.
            var targetHeight = IsStuck ? 0f : TargetHeightForHalfOpen;
            if (firstTrigger) {
                CharacterTurnSystem.Instance.ActiveEvents.Add(this);
                AnimateSpikes(targetHeight, 0.65f, Ease_SinInOut);
                // The 0.8 s delay outlasts both the 0.65 s spike animation and the 0.6 s sprite
                // animation, so ActiveEvents holds the door until the motion ends.
                StartCoroutine(DelayRemoveBlocker(0.8f));
            }
            else {
                AnimateSpikes(targetHeight);
            }
        }
        else {
            Vector2 size = IsStuck ? Shutdown_SpriteRendSize : HalfOpen_SpriteRendSize;
            var spriteRenderer = portcullis.GetComponent<SpriteRenderer>();
            if (firstTrigger) {
                CharacterTurnSystem.Instance.ActiveEvents.Add(this);

                if (AnimationRoutine != null) {
                    StopCoroutine(AnimationRoutine);
                }
                AnimationRoutine = StartCoroutine(Door.AnimateSpriteRendererSize(spriteRenderer, size, 0.6f, Ease_SinInOut));

                StartCoroutine(DelayRemoveBlocker(0.8f));
            }
            else {
                spriteRenderer.size = size;
            }
        }
        // The half-open sound plays on every toggle, in both directions, whether or not the change
        // was animated.
        AudioManager.Instance.PlaySfx(HalfOpenSfx);
    }

    private IEnumerator DelayRemoveBlocker(float delay) {
        yield return new WaitForSeconds(delay); // wait for close animation
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    public void Open(Creature creature) {
        StartCoroutine(OpenRoutine(creature));
    }

    public IEnumerator OpenRoutine(Creature creature) {
        // The door stays in ActiveEvents for the whole routine, including the stuck case, and is
        // removed at its end.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        if (IsStuck == true) {
            AudioManager.Instance.PlaySfx(AudioFiles.Instance.Discovery);
            MessageData message = new MessageData(LocalizationManager.Localize("CharacterSpeech.DoorNeedsMechanism"), creature.transform);
            MessageSystem.Instance.AddMessageToQueue(message);
        }
        else {
            // Unsubscribing first makes a successful open happen only once, because later
            // interactions no longer reach Open.
            GetComponent<InteractableMapObject>().OnInteract -= Open;
            AudioManager.Instance.PlaySfx(OpenSfx);

            if (UseSpikeAnimation) {
                var targetHeight = 0.57f;
                AnimateSpikes(targetHeight, 0.4f, Ease_SinOut);
            }
            else {
                StartCoroutine(Door.AnimateSpriteRendererSize(portcullis.GetComponent<SpriteRenderer>(), Raised_SpriteRendSize, 0.65f, Ease_SinOut));
            }

            yield return new WaitForSeconds(0.2f);
            GetComponent<MapObject>().IsVisionBlocker = false;
            GetComponent<MapObject>().IsPathBlocker = PathBlockingType.None;
            GetComponent<MapObjectAnimations>().MoveUpFade();
            var fogList = new List<Vector2Int> { GetComponent<MapObject>().GridPosition };
            // Visibility is reset for the door's cell and the fog there is revealed before the
            // object leaves the map area. Any exit arrow on the same cell is then shown.
            Map.Instance.MapAreaRef.ResetVisibilityForPoint(GetComponent<MapObject>().GridPosition);
            Map.Instance.MapAreaRef.Reveal(fogList);
            Map.Instance.MapAreaRef.RemoveMapObject(GetComponent<MapObject>());

            var exitTile = Map.Instance.MapAreaRef.TileAt<ExitArrowTile>(GetComponent<MapObject>().GridPosition, false);
            if (exitTile) {
                exitTile.RevealNow();
            }
            yield return null;
        }
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    private void AnimateSpikes(float targetHeight, float? duration = null, AnimationCurve ease_SinInOut = null) {
        // With a duration, the staggered coroutine runs after the previous one is stopped, and
        // tweens it already started keep running. Without a duration, every spike of the current
        // portcullis jumps straight to targetHeight.
        if (duration != null) {
            if (AnimationRoutine != null) {
                StopCoroutine(AnimationRoutine);
            }
            AnimationRoutine = StartCoroutine(AnimatingSpikes(targetHeight, duration.Value, ease_SinInOut));
        }
        else {
            var root = portcullis;
            for (int i = 0; i < root.childCount; i++) {
                var spikeSr = root.GetChild(i).GetComponent<SpriteRenderer>();
                var spikeMat = spikeSr.material;
                spikeMat.SetFloat(propertyShaderID, targetHeight);
            }
        }
    }

    private IEnumerator AnimatingSpikes(float targetHeight, float duration, AnimationCurve ease) {
        var root = portcullis;
        var count = root.childCount;

        // Each spike tweens for half the duration, at least 0.15 s, and the start times are spread
        // over the rest. For 0.65 s and 6 spikes, spikeAnimTime is 0.325, timeToTriggerAnims is
        // 0.325 and delayBetweenAnims is 0.325 / 5 = 0.065 s, so the last spike starts at 0.325 s
        // and ends at 0.65 s.
        var spikeAnimTime = Mathf.Max(0.15f, duration * 0.5f); // animation to happen in 1/2 of the total duration remaining for all spikes of portcullis
        spikeAnimTime = Mathf.Min(spikeAnimTime, duration);
        var timeToTriggerAnims = duration - spikeAnimTime; // remaining duration to start each spike animation 
        timeToTriggerAnims = Mathf.Max(0, timeToTriggerAnims);
        float delayBetweenAnims = timeToTriggerAnims / (count - 1);
        Debug.Log($"duration={duration}, spikeTime={spikeAnimTime}, delay={delayBetweenAnims}");
        for (int i = 0; i < count; i++) {
            var spikeSr = root.GetChild(i).GetComponent<SpriteRenderer>();
            var spikeMat = spikeSr.material;
            spikeMat.DOFloat(targetHeight, propertyShaderID, spikeAnimTime).SetEase(ease);
            if (i < count - 1) { // no need to wait at the end
                yield return new WaitForSeconds(delayBetweenAnims);
            }
        }
    }
}
