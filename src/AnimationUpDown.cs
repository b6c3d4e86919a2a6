/*
 * Makes an object bob up and down forever. The local y offset tweens from 0 to Distance over
 * Length seconds and back. With RandomStartingPosition the resting point is first raised by a
 * random amount up to Distance, so the whole band shifts. For example, with Distance 0.5 and a
 * raise of 0.2, the object moves between 0.2 and 0.7 above its placed position.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimationUpDown : MonoBehaviour 
{
    public float Distance;
    public Ease EaseStyle;
    public bool RandomStartingPosition;
    public float Length;

    /// <summary>
    /// Kills the infinite tween so its delegate stops writing to a destroyed transform.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < ToDestroyTweens.Count; i++)
        {
            ToDestroyTweens[i].Kill();
        }
    }

    void Start()
    {
        float yMovement = 0;

        if (RandomStartingPosition)
        {
            transform.localPosition += new Vector3(0, Random.Range(0, Distance), 0);
        }

        Vector3 startPosition = transform.localPosition;
        ToDestroyTweens.Add(DOTween.To(() => yMovement, x => yMovement = x, Distance, Length).SetEase(EaseStyle)
                            .SetLoops(-1, LoopType.Yoyo)
                            .OnUpdate(delegate
                            {
                                transform.localPosition = startPosition + new Vector3(0, yMovement, 0);
                            }));
    }

    void Update()
    {

    }

    private List<DG.Tweening.Tweener> ToDestroyTweens = new List<Tweener>();
}
