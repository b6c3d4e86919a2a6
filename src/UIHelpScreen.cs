/*
 * Shows localized help text on Root. Hide deactivates Root, then runs the callback passed to the
 * most recent Show.
 */
using System;
using Assets.SimpleLocalization.Scripts;
using UnityEngine;

public class UIHelpScreen : SingletonMonoBehaviour<UIHelpScreen>
{
    public GameObject Root;
    public LocalizeTextTMP Info;

    Action OnHide;

    public void Show(TextData info, Action onHide)
    {
        OnHide = onHide;
        Root.SetActive(true);
        Info.UpdateTextAndApply(info);
    }

    public void Hide()
    {
        Root.SetActive(false);

        OnHide.Invoke();
    }
}
