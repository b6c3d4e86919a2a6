/*
 * Animates coins that rise from a start point and then fly to a fixed target transform, crediting
 * the Pouch singleton with one coin as each one arrives, and plays a shine-and-glow effect on the
 * bag sprite while it is visible. PlayGetCoinsAnimation starts one coroutine per coin, staggered
 * by DelayBetweenCoins, and each coroutine runs a rise phase and then a travel phase, both shaped
 * by an animation curve. Update starts the bag tween, tagged with this component as its id, when
 * the bag becomes visible and kills it when the bag leaves view.
 */
using System.Collections;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

public class LootBag : SingletonMonoBehaviour<LootBag>
{
    public float DelayBetweenCoins;
    public AnimationCurve UpwardCurve;
    public AnimationCurve TravelCurve;
    public Transform CoinEndPosition;
    public Vector2 lastPos;
    public SpriteRenderer Bag;
    public SpriteRenderer BagGlow;

    [Header("Debug")]
    public Color OriginalColor;

    void Start()
    {
        // The glow's inspector color is kept as the tween target and its alpha is dimmed to 0.25,
        // so the yoyo tween brightens the glow to the stored color and back.
        Color color = BagGlow.color;
        OriginalColor = color;
        color.a = 0.25f;
        BagGlow.color = color;
        //we don't need the glow effect in the gamepad version
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            BagGlow.gameObject.SetActive(false);
        }
        
    }

    void Update()
    {
        // When Start has disabled the glow, Update returns here and never starts or kills any
        // tween.
        if (!BagGlow.gameObject.activeSelf)
        {
            return;
        }
        if (Bag.isVisible)
        {
            // SetId(this) lets IsTweening and Kill find this sequence; without the check a new
            // sequence would start every frame. The shine sweeps from 0 to 1 over 1 s while the
            // glow reaches full color in 0.5 s and yoyos back, then 1.6 s pass, so when the
            // sequence ends a later frame builds the next one.
            if (!DOTween.IsTweening(this))
            {
                float fromTime = 1.0f;
                DOTween.Sequence().Join(Bag.material.DOFloat(1f, "_ShineLocation", fromTime).From(0f)
                    .SetEase(Ease.Linear)).Join(BagGlow.DOColor(OriginalColor, fromTime * 0.5f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo)).AppendInterval(1.6f).Restart(true, -1).SetId(this);
            }
        }
        else
        {
            if (DOTween.IsTweening(this))
            {
                DOTween.Kill(this);
                
            }
        }
    }

    [Button]
    public void Test()
    {
        PlayGetCoinsAnimation(lastPos, 5);
    }
    
    
    public Vector2 UpwardsOffset = new Vector2(0f, 2f);
    public float UpwardTime = 0.3f;
    public float TravelTime = 0.5f;
    public Vector3 StartScaleCoin = new Vector3(0.5f, 0.5f, 0.5f);
    public Vector3 EndScaleCoin = new Vector3(1.5f, 1.5f, 1.5f);
    public void PlayGetCoinsAnimation(Vector2 startPos, int amount)
    {
        // Kept so the Test button can replay the effect at the last start point.
        lastPos = startPos;
        for (int i = 0; i < amount; i++)
        {
            // Coin i waits i * DelayBetweenCoins; for example, with a delay of 0.1 and an amount
            // of 5, coins start at 0, 0.1, 0.2, 0.3 and 0.4 s. An amount of zero or less starts no
            // coin.
            StartCoroutine(Animate(i * DelayBetweenCoins, SingletonMonoBehaviour<PrefabLibrary>.Instance.Coin, startPos));
        }
    }

    private IEnumerator Animate(float startDelay, GameObject prefab, Vector2 startPosition)
    {
        if (startDelay > 0)
        {
            yield return new WaitForSeconds(startDelay); 
        }

        // The coin is parented to this object but placed at the start point in world space.
        GameObject coin = Instantiate(prefab, startPosition, Quaternion.identity, transform);
        Vector2 upwardTarget = startPosition + UpwardsOffset;

        float elapsed = 0f;
        coin.transform.localScale = StartScaleCoin;
        Vector3 initialScale = StartScaleCoin;
        Vector3 targetScale = EndScaleCoin;
        
        while (elapsed < UpwardTime)
        {
            elapsed += Time.deltaTime;
            // Clamping makes the last frame of the phase evaluate the curve at exactly 1 even when
            // elapsed overshoots UpwardTime.
            float t = Mathf.Clamp01(elapsed / UpwardTime);
            float evaluatedT = UpwardCurve.Evaluate(t);
            coin.transform.position = Vector2.Lerp(startPosition, upwardTarget, evaluatedT);
            coin.transform.localScale = Vector3.Lerp(initialScale, targetScale, evaluatedT);

            yield return null;
        }

        // The travel phase begins where the rise ended, and the target is read once here, so
        // moving CoinEndPosition mid-flight does not change the path.
        Vector3 startPos = coin.transform.position;
        Vector3 endPos = CoinEndPosition.position;

        elapsed = 0f;
        while (elapsed < TravelTime)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / TravelTime);
            float evaluatedT = TravelCurve.Evaluate(t);
            coin.transform.position = Vector3.Lerp(startPos, endPos, evaluatedT);
            yield return null;
        }

        Destroy(coin);
        // One coin is credited per arriving coin, and only when a Pouch instance exists; otherwise
        // the coin is just destroyed.
        if (SingletonMonoBehaviour<Pouch>.Instance)
        {
            SingletonMonoBehaviour<Pouch>.Instance.AddCoins(1);
        }
    }
}
