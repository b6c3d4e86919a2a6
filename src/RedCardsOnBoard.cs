/*
 * Fires the Animator's "Juggle" trigger at most once per 0.75 seconds and ignores calls made
 * during that window.
 */
using System.Collections;
using UnityEngine;

public class RedCardsOnBoard : SingletonMonoBehaviour<RedCardsOnBoard>
{
   

    private bool isAnimating = false;

    public void PlayAnimation()
    {
        if (isAnimating)
        {
            return;
        }

        GetComponent<Animator>().SetTrigger("Juggle");
        StartCoroutine(ResetAnimationFlagAfter(0.75f));
    }

    private IEnumerator ResetAnimationFlagAfter(float duration)
    {
        // The coroutine runs this step synchronously inside StartCoroutine, so the flag is already
        // set when PlayAnimation returns.
        isAnimating = true;
        yield return new WaitForSeconds(duration);
        isAnimating = false;
    }
}
