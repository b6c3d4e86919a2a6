/*
 * Plays the Animator's Juggle trigger at most once per 0.75 s; calls during that window are
 * ignored, since the coroutine sets isAnimating before its first yield.
 */
using UnityEngine;
using System.Collections;

public class BlueCardsOnBoard : SingletonMonoBehaviour<BlueCardsOnBoard>
{
    private bool isAnimating;

    public void PlayAnimation()
    {
        if (isAnimating)
        {
            return;
        }

        GetComponent<Animator>().SetTrigger("Juggle");
        StartCoroutine(ResetAnimationFlagAfter(0.75f));
    }

    IEnumerator ResetAnimationFlagAfter(float duration)
    {
        isAnimating = true;

        yield return new WaitForSeconds(duration);

        isAnimating = false;
    }
}
