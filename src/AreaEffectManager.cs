/*
 * Draws straight lines of indicator prefabs across grid cells and can pulse them in a loop.
 * CreateIndicators places one prefab per cell, hides edge children so that neighbouring pieces
 * join into one line, and records objects, tweens and the animation coroutine in a
 * DisplayedIndicators. Clear undoes all three and drops the record from AllActiveAreaIndicators.
 * The caller keeps the returned record and must pass it to Clear, or the coroutine keeps running
 * forever.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using NaughtyAttributes;

public class AreaEffectManager : SingletonMonoBehaviour<AreaEffectManager>
{
    public GameObject AreaIndicatorPrefab;

    [Header("Animated")]
    public float AnimationDuration = 0.5f;
    public Color BaseColor = Color.white;
    public Color AnimationColor = Color.red;
    public Vector3 BaseScale = new Vector3(1, 1, 1);
    public Vector3 AnimationScale = new Vector3(1.1f, 1.1f, 1.1f);
    public float DelayBetweenIndicators = 0.8f;
    public float IntervalAtTheEndOfAnimation = 0.5f;

    [Header("Debug")] 
    public List<DisplayedIndicators> AllActiveAreaIndicators = new List<DisplayedIndicators>();

    public Vector2Int Debug_Start;
    public Vector2Int Debug_End;
    public bool Debug_Animated;

    /// <summary>
    /// Editor button that draws a line from Debug_Start to Debug_End with the one-by-one glow.
    /// </summary>
    [Button]
    public void Debug_Create()
    {
        CreateIndicators(Debug_Start, Debug_End, AnimationType.OneByOneGlow);
    }

    [Button]
    public void Debug_ClearAll()
    {
        // i never changes, so this keeps clearing entry 0; Clear removes that entry each time, and
        // the loop ends when the list is empty.
        for (int i = 0; i < AllActiveAreaIndicators.Count; --i, ++i)
        {
            Clear(AllActiveAreaIndicators[i]);
        }
    }

    /// <summary>
    /// Stops the coroutine first so it can't start new tweens, kills the current tweens, destroys
    /// the indicator objects and removes the record.
    /// </summary>
    public void Clear(DisplayedIndicators areaIndicators)
    {
        if (areaIndicators.Animation != null)
        {
            StopCoroutine(areaIndicators.Animation);
        }

        foreach (var tween in areaIndicators.Tweens)
        {
            tween.Kill();
        }

        foreach (var g in areaIndicators.Indicators)
        {
            Destroy(g);
        }

        AllActiveAreaIndicators.Remove(areaIndicators);
    }

    public DisplayedIndicators CreateIndicators(Vector2Int from, Vector2Int target, AnimationType anim)
    {
        var d = new DisplayedIndicators();
        AllActiveAreaIndicators.Add(d);

        Vector2Int next = from;

        int count = 0;
        // The number of steps is the larger axis distance; the line runs along x when the x values
        // differ, else along y, and never turns.
        int max = Mathf.Max(Mathf.Abs(from.x - target.x), Mathf.Abs(from.y - target.y));
        // Example: from (2,5) to (5,5) gives max 3 and cells x = 2, 3, 4, 5. The first cell hides
        // child 1, the last hides child 3 and the middle cells hide both. The loop stops once next
        // reaches target or count passes max. When from equals target, one cell is placed and
        // child 0 is hidden.
        do
        {
            next = from;

            var go = Instantiate(AreaIndicatorPrefab, Vector3.zero, Quaternion.identity, transform);
            d.Indicators.Add(go);

            int indexToHide1 = 0;
            int indexToHide2 = 0;

            if (from.x < target.x)
            {
                next.x = from.x + count;
                indexToHide1 = 1;
                indexToHide2 = 3;
            }
            else if (from.x > target.x)
            {
                next.x = from.x - count;
                indexToHide1 = 3;
                indexToHide2 = 1;
            }
            else if (from.y < target.y)
            {
                next.y = from.y + count;
                indexToHide1 = 2;
                indexToHide2 = 0;
            }
            else if (from.y > target.y)
            {
                next.y = from.y - count;
                indexToHide1 = 0;
                indexToHide2 = 2;
            }

            if (count == 0)
            {
                go.transform.GetChild(indexToHide1).gameObject.SetActive(false);
            }
            else if (count == max)
            {
                go.transform.GetChild(indexToHide2).gameObject.SetActive(false);
            }
            else
            {
                go.transform.GetChild(indexToHide2).gameObject.SetActive(false);
                go.transform.GetChild(indexToHide1).gameObject.SetActive(false);
            }

            // Grid cells become world positions through Queries.GetRenderCoordinatesFromGridCell.
            go.transform.position = Queries.GetRenderCoordinatesFromGridCell(next);
            count++;
        }
        while (count <= max && next != target);

        var allShown = d.Indicators;

        for (int i = 0; i < allShown.Count; ++i)
        {
            allShown[i].transform.localScale = BaseScale;

            foreach (var sprite in allShown[i].GetComponentsInChildren<SpriteRenderer>())
            {
                sprite.color = BaseColor;
                sprite.sortingOrder = 1;
            }
        }

        // With None, no coroutine is started and Animation stays null, which Clear allows for.
        if (anim != AnimationType.None)
        {
            d.Animation = StartCoroutine(Animate(d, anim));
        }

        return d;
    }

    /// <summary>
    /// Each pulse scales up and shifts towards AnimationColor over half of AnimationDuration, then
    /// comes back, because each yoyo tween loops twice. Both branches loop forever, so only Clear
    /// or destroying this object stops them.
    /// </summary>
    private IEnumerator Animate(DisplayedIndicators displayedIndicators, AnimationType animType)
    {
        if (animType == AnimationType.OneByOneGlow)
        {
            var delay = new WaitForSeconds(DelayBetweenIndicators);

            var allShown = displayedIndicators.Indicators;

            while (true)
            {
                // Only the current pass's tweens are kept, so Clear kills the ones that may still
                // be running.
                displayedIndicators.Tweens.Clear();

                for (int i = 0; i < allShown.Count; ++i)
                {
                    Tween t = allShown[i].transform.DOScale(AnimationScale, AnimationDuration * 0.5f).SetLoops(2, LoopType.Yoyo);
                    displayedIndicators.Tweens.Add(t);

                    foreach (var sprite in allShown[i].GetComponentsInChildren<SpriteRenderer>())
                    {
                        t = sprite.DOColor(AnimationColor, AnimationDuration * 0.5f).SetLoops(2, LoopType.Yoyo);
                        displayedIndicators.Tweens.Add(t);
                    }

                    // Waiting after each indicator makes the glow travel along the line. With four
                    // indicators and the default values, a pass takes 4 × 0.8 + 0.5 = 3.7 seconds.
                    yield return delay;
                }

                yield return new WaitForSeconds(IntervalAtTheEndOfAnimation);
            }
        }

        {
            // Reached only for types other than OneByOneGlow, because that branch never exits.
            // Here all indicators pulse at once, then wait IntervalAtTheEndOfAnimation.
            var allShown = displayedIndicators.Indicators;

            while (true)
            {
                displayedIndicators.Tweens.Clear();

                for (int i = 0; i < allShown.Count; ++i)
                {
                    Tween t = allShown[i].transform.DOScale(AnimationScale, AnimationDuration * 0.5f).SetLoops(2, LoopType.Yoyo);
                    displayedIndicators.Tweens.Add(t);

                    foreach (var sprite in allShown[i].GetComponentsInChildren<SpriteRenderer>())
                    {
                        t = sprite.DOColor(AnimationColor, AnimationDuration * 0.5f).SetLoops(2, LoopType.Yoyo);
                        displayedIndicators.Tweens.Add(t);
                    }
                }


                yield return new WaitForSeconds(IntervalAtTheEndOfAnimation);

            }
        }
    }

    /// <summary>
    /// Holds everything CreateIndicators made for one line, so Clear can undo all of it.
    /// </summary>
    [System.Serializable]
    public class DisplayedIndicators
    {
        public Coroutine Animation;
        public List<GameObject> Indicators = new List<GameObject>();
        public List<Tween> Tweens = new List<Tween>();
    }

    public enum AnimationType
    {
        None,
        OneByOneGlow,
        AllTogetherGlow,
    }
}
