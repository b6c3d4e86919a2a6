/*
 * A physics coin inside the pouch. Touching the CoinOverflowTrigger fades the coin out and removes
 * it, and DestroyAndReplace removes it at once. Both paths lower Pouch.CurrentCoinCount and then
 * call AddCoins(1). Impacts raise Pouch's audio request counters according to their speed.
 */
using UnityEngine;
using DG.Tweening;

public class UICoin : MonoBehaviour
{
    public SpriteRenderer SpriteRend;
    public Collider2D Col;
    public bool IsFading;
    public Rigidbody2D RB;
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("CoinOverflowTrigger") == true)
        {
            // Marks the coin so that DestroyAndReplace skips it and it is not counted a second
            // time.
            IsFading = true;

            SingletonMonoBehaviour<Pouch>.Instance.CurrentCoinCount--;
            SingletonMonoBehaviour<Pouch>.Instance.AddCoins(1);
            
            Col.gameObject.SetActive(false);
            
            float t = 0.75f;
            // Detached from its parent before fading, so it no longer follows that parent while it
            // fades.
            transform.SetParent(null);
            SpriteRend.DOFade(0, t).SetEase(Ease.InSine);
            // Destroyed 0.1 s after the 0.75 s fade ends.
            Destroy(gameObject, t + 0.1f);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (SingletonMonoBehaviour<Pouch>.Instance.IsVisibleAndInteractive() == false)
        {
            return;
        }

        // Speeds below 5 request no sound. From 5 up to 13 only a pouch-edge hit counts; at 13 and
        // above a coin-on-coin hit counts as well.
        if (collision.relativeVelocity.magnitude < 5)
        {
            return;
        }

        if (collision.collider is EdgeCollider2D)
        {
            SingletonMonoBehaviour<Pouch>.Instance.AudioRequests_CoinHitPouch++;
        }
        
        if (collision.relativeVelocity.magnitude < 13)
        {
            return;
        }

        if (collision.gameObject.GetComponent<UICoin>() == true)
        {
            SingletonMonoBehaviour<Pouch>.Instance.AudioRequests_CoinHitCoin++;
        }
    }

    public void DestroyAndReplace()
    {
        if (IsFading == true)
        {
            return;
        }
        
        SingletonMonoBehaviour<Pouch>.Instance.CurrentCoinCount--;
        SingletonMonoBehaviour<Pouch>.Instance.AddCoins(1);
        
        Destroy(gameObject);
    }
}
