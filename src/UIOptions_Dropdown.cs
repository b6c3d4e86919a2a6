/*
 * Drives a TMP_Dropdown in one of two modes. It uses localized mode when localization keys are
 * set, and otherwise a list of string/font pairs. Each rebuild keeps the dropdown's current index
 * and restores it without raising a change. On a localization change, localized mode re-localizes
 * the options and their fonts. String mode only swaps the cached font, and only if the flag was
 * set before Start. A selection reaches OnSelectionChanged, which updates the caption font in
 * string mode and then forwards the index to Confirm.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIOptions_Dropdown : MonoBehaviour
{
    public Action<int> Confirm { get; set; }

    [SerializeField] private List<TextData> _localizedChoices = new();

    [SerializeField] private List<(string, TMP_FontAsset)> _stringWithFontChoices = new();
    
    [SerializeField] private TMP_Dropdown _dropdown;
    
    [SerializeField] private TMP_Text _currentChoice;

    [SerializeField] private bool _hasStringChoicesWithUpdatableFont;
    
    private void Start()
    {
        // The mode is chosen only here: any localization key puts the component in localized mode
        // for its whole life.
        if (_localizedChoices.Count > 0)
        {
            Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged += UpdateLocalizedChoices;
            UpdateLocalizedChoices();
        }
        else
        {
            // This flag is read only at Start. Setting it later through
            // SetAvailableChoices(List<string>) does not add the subscription.
            if (_hasStringChoicesWithUpdatableFont)
            {
                Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged += UpdateCachedFontAndCurrentChoiceFont;
            }
            
            UpdateStringChoices();
            // The dropdown's current index must be valid in the pair list here, or the lookup
            // throws.
            _currentChoice.font = _stringWithFontChoices[_dropdown.value].Item2;
        }
    }

    private void OnDestroy()
    {
        // Both handlers are removed whatever the mode, because removing a delegate that was never
        // added has no effect.
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged -= UpdateLocalizedChoices;
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged -= UpdateCachedFontAndCurrentChoiceFont;
    }

    public void OnDropdownClicked()
    {
        UpdateAllDropdownValues();
    }

    public void SetAvailableChoices(List<(string, TMP_FontAsset)> newChoices)
    {
        _stringWithFontChoices.Clear();
        _stringWithFontChoices.AddRange(newChoices);

        UpdateStringChoices();
    }

    public void SetAvailableChoices(List<string> newChoices)
    {
        // Plain strings get the current primary font for every entry, and the flag marks them for
        // font refreshes on language change.
        _hasStringChoicesWithUpdatableFont = true;
        _stringWithFontChoices.Clear();

        List<(string, TMP_FontAsset)> tmpConvertedList = new();
        TMP_FontAsset fontToUse = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        
        for (int i = 0; i < newChoices.Count; i++)
        {
            tmpConvertedList.Add((newChoices[i], fontToUse));
        }
        
        _stringWithFontChoices.AddRange(tmpConvertedList);

        UpdateStringChoices();
    }
    
    public void SetCurrentChoiceWithoutNotify(int index)
    {
        _dropdown.SetValueWithoutNotify(index);
    }

    public void UpdateAllDropdownValues()
    {
        if (_localizedChoices.Count > 0)
        {
            UpdateLocalizedChoices();
        }
        else
        {
            UpdateStringChoices();
            SetFontToStringChoices();
        }
    }

    /// <summary>
    /// The index is read before ClearOptions and written back with SetValueWithoutNotify. A rebuild
    /// therefore keeps the selection and does not fire the dropdown's change callback.
    /// </summary>
    private void UpdateStringChoices()
    {
        int cachedCurrentChoice = _dropdown.value;

        _dropdown.ClearOptions();

        for (int i = 0; i < _stringWithFontChoices.Count; i++)
        {
            _dropdown.options.Add(new TMP_Dropdown.OptionData(_stringWithFontChoices[i].Item1));
        }

        _dropdown.SetValueWithoutNotify(cachedCurrentChoice);
        _dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Hack: We can't use PostEvent for the input right now, so to enable keyboard/gamepad navigation with the selected option during hover, we need to also set the text/font of the option displayed at that time... sad :)
    /// </summary>
    private void SetFontToStringChoices()
    {
        int currentChoiceIndex = 0;

        // Content Root Tag has 1 child object which is the shown selected option AND the rest of the options! So we start in the loop from 1 instead of the typical 0!
        Transform content = GetComponentInChildren<UIDropdownContentRootTag>().transform;

        // Child i (from 1) gets the font of choice i-1, so the content root must not have more
        // than one child beyond the choice count.
        for (int i = 1; i < content.childCount; i++)
        {
            content.GetChild(i).GetComponentInChildren<TMP_Text>().font = _stringWithFontChoices[currentChoiceIndex].Item2;
            currentChoiceIndex++;
        }
    }

    private void UpdateCachedFontAndCurrentChoiceFont()
    {
        TMP_FontAsset fontToUse = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        // A list indexer returns a copy of the tuple, so each entry is rebuilt and written back
        // instead of changing its font in place.
        for (int i = 0; i < _stringWithFontChoices.Count; i++)
        {
            (string, TMP_FontAsset) tmp = (_stringWithFontChoices[i].Item1, fontToUse);
            _stringWithFontChoices[i] = tmp;
        }

        _currentChoice.font = _stringWithFontChoices[_dropdown.value].Item2;
    }

    private void UpdateLocalizedChoices()
    {
        int cachedCurrentChoice = _dropdown.value;

        _dropdown.ClearOptions();

        for (int i = 0; i < _localizedChoices.Count; i++)
        {
            string localizedText = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(_localizedChoices[i].TextKey);
            _dropdown.options.Add(new TMP_Dropdown.OptionData(localizedText));
        }
        
        _dropdown.SetValueWithoutNotify(cachedCurrentChoice);
        _dropdown.RefreshShownValue();

        TMP_FontAsset fontToUse = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        
        // Every active TMP_Text under the dropdown gets the same language font, the caption
        // included. GetComponentsInChildren skips inactive objects by default.
        foreach (TMP_Text text in _dropdown.GetComponentsInChildren<TMP_Text>())
        {
            text.font = fontToUse;
        }
    }

    public void OnSelectionChanged(int newValue)
    {
        // In localized mode the pair list is empty, so the font is left as UpdateLocalizedChoices
        // set it.
        if (_stringWithFontChoices.Count > 0)
        {
            _currentChoice.font = _stringWithFontChoices[newValue].Item2;
        }

        Confirm(newValue);
    }
}
