using UnityEngine;

/// <summary>
/// SelectorRoot needs at least two children: child 0 is shown when the option is selected and child
/// 1 when it is not.
/// </summary>
public abstract class UIHorizontalOptions : MonoBehaviour
{
    [SerializeField] private Transform SelectorRoot;

    /// <summary>
    /// If true, this options stack will confirm it's value everytime it's modified!
    /// Use this for optoins that should change every single time its changed
    /// by comparison, you may wish to manually call Confirm always though if this is true (e.g. for menu buttons)
    /// </summary>
    public bool AutoConfirmWhenMoveLeftRight;

    /// <summary>
    /// Selection state is read straight from child 0, so other code that toggles that object
    /// changes this result.
    /// </summary>
    public bool IsSelected()
    {
        return SelectorRoot.GetChild(0).gameObject.activeSelf;
    }

    public void SetToSelected()
    {
        SelectorRoot.GetChild(0).gameObject.SetActive(true);
        SelectorRoot.GetChild(1).gameObject.SetActive(false);
    }

    public void SetToUnselected()
    {
        SelectorRoot.GetChild(0).gameObject.SetActive(false);
        SelectorRoot.GetChild(1).gameObject.SetActive(true);
    }

    /// <summary>
    /// Empty by default so simple options such as buttons ignore left and right input.
    /// </summary>
    public virtual void Move_Left()
    {
    }

    public virtual void Move_Right()
    {
    }

    public abstract void OnConfirm();
}
