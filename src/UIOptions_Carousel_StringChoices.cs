/*
 * Shows one string at a time from a list in a TMP text, and left/right input cycles through the
 * list, wrapping at both ends. Every index change goes through SelectedIndex, whose setter wraps
 * the index and rewrites the shown text. OnConfirm passes the current index to Confirm. The text's
 * font follows the current language: Start sets it, and it is set again on each localization
 * change until OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIOptions_Carousel_StringChoices : UIHorizontalOptions
{
    [SerializeField] private List<string> _choices = new();
    
    [SerializeField] private TMP_Text _currentChoice;

    private int _selectedIndex;

    public Action<int> Confirm { get; set; }

    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // The index wraps instead of clamping: with three choices, -1 becomes 2 and 3 becomes
            // 0. The list must hold at least one choice, because the text is then read from it.
            if (value < 0)
                _selectedIndex = _choices.Count - 1;
            else if (value > _choices.Count - 1)
                _selectedIndex = 0;
            else
                _selectedIndex = value;

            _currentChoice.text = _choices[_selectedIndex];
        }
    }

    public void Start()
    {
        UpdateFont();
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged += UpdateFont;
    }
    
    public void OnDestroy()
    {
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged -= UpdateFont;
    }

    private void UpdateFont()
    {
        _currentChoice.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(
            FontType.Primary);
    }

    public void UpdateAvailableChoices(List<string> newChoices)
    {
        // The list is replaced without resetting the index or the text, so the shown string only
        // changes at the next SelectedIndex assignment.
        _choices.Clear();
        _choices.AddRange(newChoices);
    }

    #region Implement

    public override void Move_Left()
    {
        SelectedIndex--;
    }

    public override void Move_Right()
    {
        SelectedIndex++;
    }

    public override void OnConfirm()
    {
        Confirm(SelectedIndex);
    }

    #endregion
}
