/*
 * Works like the plain string carousel, except each choice carries its own font. The SelectedIndex
 * setter wraps at both ends and applies both the text and the font of the chosen pair. Nothing
 * here follows localization changes: fonts come only from the supplied pairs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIOptions_Carousel_StringWithFontChoices : UIHorizontalOptions
{
    [SerializeField] private List<(string, TMP_FontAsset)> _choices = new();
    
    [SerializeField] private TMP_Text _currentChoice;

    private int _selectedIndex;

    public Action<int> Confirm { get; set; }

    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // With four choices, Move_Left from 0 gives -1, which wraps to 3, and Move_Right from
            // 3 gives 4, which wraps to 0.
            if (value < 0)
                _selectedIndex = _choices.Count - 1;
            else if (value > _choices.Count - 1)
                _selectedIndex = 0;
            else
                _selectedIndex = value;

            _currentChoice.text = _choices[_selectedIndex].Item1;
            _currentChoice.font = _choices[_selectedIndex].Item2;
        }
    }

    public void UpdateAvailableChoices(List<(string, TMP_FontAsset)> newChoices)
    {
        // The current index and the displayed text/font stay as they are until SelectedIndex is
        // next assigned.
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
