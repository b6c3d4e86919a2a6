/*
 * Selects the active language of the SimpleLocalization LocalizationManager and maps each language
 * to its fonts. TextData bundles a text key, a font style and optional formatting arguments. Awake
 * calls LocalizationManager.Read. Start picks a language from the operating system language and
 * falls back to English. The language is stored as the enum name string, and
 * GetFontForCurrentLanguage parses that string back to find the matching LanguageData.
 */
using Assets.SimpleLocalization.Scripts;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class TextData
{
    public FontType Type;
    public string TextKey = "";
    /// <summary>
    /// Defaults to an empty array, and the three-argument constructor wraps its single value as a
    /// one-element array.
    /// </summary>
    public object[] DynamicInfo = new object[0];

    public TextData()
    {
    }

    public TextData(string textKey, FontType type = FontType.Primary)
    {
        this.TextKey = textKey;
        this.Type = type;
    }

    public TextData(string textKey, FontType type, object dynamicInfo)
    {
        this.TextKey = textKey;
        this.Type = type;
        this.DynamicInfo = new object[] { dynamicInfo };
    }
}

[System.Serializable]
public class LanguageData
{
    public SupportedLanguages language;
    public TMP_FontAsset Primary;
    public TMP_FontAsset Secondary;
    public TMP_FontAsset Header;
}

public class LocalizationController : SingletonMonoBehaviour<LocalizationController>
{
    [Header("Global Localized Words")]
    public TextData GLW_New;
    public TextData GLW_Evolution;
    public TextData GLW_Credits;
    public TextData GLW_Back;
    public TextData GLW_Upgrade;
    public TextData GLW_RefundAll;
    public TextData GLW_Choose;
    public TextData GLW_Reroll;
    public TextData GLW_Level;
    public TextData GLW_Apply;
    public TextData GLW_Mutation;
    public TextData GLW_Bomb;
    public TextData GLW_Continue;
    public TextData GLW_None;

    /// <summary>
    /// The font getters search this linearly, so the first entry for a language wins and a language
    /// with no entry yields null.
    /// </summary>
    public LanguageData[] SupportedLanguagesSpecs = new LanguageData[0];

    protected override void Awake()
    {
        base.Awake();
        LocalizationManager.Read();
    }

    SystemLanguage GetSystemLanguage()
    {
        return Application.systemLanguage;
    }

    void Start()
    {
        // Runs on every start, whatever settings were saved. GameSettings may later apply the
        // user's stored language over this choice.
        switch (GetSystemLanguage())
        {
            case SystemLanguage.Greek: SetLocalization(SupportedLanguages.EL); break;
            case SystemLanguage.French: SetLocalization(SupportedLanguages.FR); break;
            case SystemLanguage.Italian: SetLocalization(SupportedLanguages.IT); break;
            case SystemLanguage.German: SetLocalization(SupportedLanguages.DE); break;
            case SystemLanguage.Spanish: SetLocalization(SupportedLanguages.ES); break;
            case SystemLanguage.Japanese: SetLocalization(SupportedLanguages.JA); break;
            case SystemLanguage.Korean: SetLocalization(SupportedLanguages.KO); break;
            case SystemLanguage.Portuguese: SetLocalization(SupportedLanguages.PT); break;
            case SystemLanguage.Russian: SetLocalization(SupportedLanguages.RU); break;
            case SystemLanguage.ChineseSimplified: SetLocalization(SupportedLanguages.ZH_HANS); break;
            case SystemLanguage.Dutch: SetLocalization(SupportedLanguages.NL); break;
            case SystemLanguage.ChineseTraditional: SetLocalization(SupportedLanguages.ZH_HANT); break;
            default: SetLocalization(SupportedLanguages.EN); break;
        }
    }

    public string GetEnglishVersionOfKey(string localizationKey)
    {
        // Looks up the EN table by the enum name string, the same form SetLocalization stores,
        // then indexes it by the given key.
        return LocalizationManager.Dictionary[SupportedLanguages.EN.ToString()][localizationKey];
    }

    public void SetLocalization(SupportedLanguages newLanguage)
    {
        // The enum name, for example ZH_HANS, becomes the language string that
        // GetFontForCurrentLanguage parses back.
        LocalizationManager.Language = newLanguage.ToString();
    }

    public TMP_FontAsset GetFont(SupportedLanguages language, FontType type)
    {
        for (int i = 0; i < SupportedLanguagesSpecs.Length; i++)
        {
            if(SupportedLanguagesSpecs[i].language == language)
            {
                switch (type)
                {
                    case FontType.Primary: return SupportedLanguagesSpecs[i].Primary;
                    case FontType.Secondary: return SupportedLanguagesSpecs[i].Secondary;
                    case FontType.Header: return SupportedLanguagesSpecs[i].Header;
                }
            }

        }

        // Reached when no entry matches the language or the FontType is none of the three handled
        // cases.
        return null;
    }

    public static T StringToEnum<T>(string value)
    {
        // Parsing ignores case, so "en" and "EN" both give SupportedLanguages.EN. An unknown name
        // makes Enum.Parse throw.
        return (T)Enum.Parse(typeof(T), value, true);
    }

    public TMP_FontAsset GetFontForCurrentLanguage(FontType type)
    {
        SupportedLanguages launcguage = StringToEnum<SupportedLanguages>(LocalizationManager.Language);
        for (int i = 0; i < SupportedLanguagesSpecs.Length; i++)
        {
            if (SupportedLanguagesSpecs[i].language == launcguage)
            {
                switch (type)
                {
                    case FontType.Primary: return SupportedLanguagesSpecs[i].Primary;
                    case FontType.Secondary: return SupportedLanguagesSpecs[i].Secondary;
                    case FontType.Header: return SupportedLanguagesSpecs[i].Header;
                }
            }
        }

        return null;
    }
}
