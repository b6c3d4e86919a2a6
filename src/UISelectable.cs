/*
 * Base for selectable menu entries. SetState shows the child of StatesRoot that matches the state
 * (index 0 unselected, 1 selected, 2 unclickable) and hides the rest. The hover callbacks set
 * IsUnderMouse, and Update fades HoverHighlight's alpha to match.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UISelectable : MonoBehaviour 
{
    public State CurrentState;
    public Transform StatesRoot;
    public bool IsUnderMouse;
    public Image HoverHighlight;

    public enum State
    {
        Unselected = 0,
        Selected = 1,
        Unclickable = 2
    }

    public virtual void SetState(State state)
    {
        CurrentState = state;

        //statesRoot - first pressable, second pressed, third unavailable
        for (int i = 0; i < StatesRoot.childCount; i++)
            StatesRoot.GetChild(i).gameObject.SetActive(false); //reset

        switch (state)
        {
            case State.Unselected:
                StatesRoot.GetChild(0).gameObject.SetActive(true);
                break;
            case State.Selected:
                StatesRoot.GetChild(1).gameObject.SetActive(true);
                break;
            case State.Unclickable:
                StatesRoot.GetChild(2).gameObject.SetActive(true);
                break;
        }
    }

    public virtual void OnHoverEnter()
    {
        IsUnderMouse = true;
    }

    public virtual void OnHoverExit()
    {
        IsUnderMouse = false;
    }

    protected virtual void Update()
    {
        if (HoverHighlight == null) return;

        float targetAlpha = 0;
        // Pulses only while hovered and unselected: PingPong over 0.5 plus 0.15 gives alpha
        // between 0.15 and 0.65; in every other case it fades to 0.
        if (IsUnderMouse && CurrentState == State.Unselected)
            targetAlpha = Mathf.PingPong(Time.time, 0.5f) + 0.15f;

        Color tempColor = HoverHighlight.color;
        tempColor.a = targetAlpha;

        // Lerping by deltaTime·3 smooths both the pulse and the fade-out.
        HoverHighlight.color = Color.Lerp(HoverHighlight.color, tempColor, Time.deltaTime * 3);
    }

    void OnDisable() //when closing previous window
    {
        // Clears hover so an entry hidden while under the cursor doesn't resume highlighting when
        // it is shown again.
        IsUnderMouse = false;
    }
}
