/*
 * Gives press feedback by shrinking a target, or this object when none is set, to 95% in x and y
 * on pointer down. Pointer up restores scale 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MobileButtonEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public GameObject TargetObject;

    float ScaleAmount = 0.95f;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (TargetObject != null)
        {
            // Scale is set outright rather than multiplied, so repeated presses never compound,
            // and z is always 1.
            TargetObject.transform.localScale = new Vector3(ScaleAmount, ScaleAmount, 1);
        }
        else
        {
            transform.localScale = new Vector3(ScaleAmount, ScaleAmount, 1);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (TargetObject != null)
        {
            TargetObject.transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
