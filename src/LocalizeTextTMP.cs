/*
 * Keeps a TMP_Text's string in step with the current language. Each setter replaces the state (the
 * TextData, the override and the appended text) and then calls Apply. Apply takes the override if
 * there is one, or else the localized key with its dynamic values, adds the appended text, and
 * sets the font for the TextData's font type. Apply is also hooked to the language-change event
 * from Awake until OnDestroy.
 */
using TMPro;
using UnityEngine;

namespace Assets.SimpleLocalization.Scripts
{
    /// <summary>
    /// Localizes the TMP_Text on the same GameObject from a TextData, and localizes it again when
    /// the language changes. Text given to OverrideText is shown as it is.
    /// </summary>
    public class LocalizeTextTMP : MonoBehaviour
    {
        public TextData Data = new TextData();

        private string OverriddenText = null;
        private string AdditionalText = "";

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so that the static event no longer
            // calls a destroyed component.
            LocalizationManager.OnLocalizationChanged += Apply;
        }

        private void Start()
        {
            Apply();
        }

        private void OnDestroy()
        {
            LocalizationManager.OnLocalizationChanged -= Apply;
        }

        public void UpdateTextAndApply(TextData textData)
        {
            Data = textData;
            OverriddenText = null;
            AdditionalText = "";
            Apply();
        }

        public void OverrideText(string text, FontType type = FontType.Primary)
        {
            // An empty key keeps localization out, while the font type still chooses the font in
            // Apply.
            Data = new TextData("", type);
            OverriddenText = text;
            AdditionalText = "";
            Apply();
        }

        /// <summary>
        /// The text is kept after the localized text, also when the language changes.
        /// </summary>
        public void AppendAdditionalText(string text)
        {
            AdditionalText += text;
            Apply();
        }

        public void Clear()
        {
            Data = new TextData();
            OverriddenText = null;
            AdditionalText = "";
            Apply();
        }

        void Apply()
        {
            TMP_Text textRef = GetComponent<TMP_Text>();
            if (textRef == null)
                return;

            // With no override and no key the text stays empty, so only AdditionalText shows:
            // after Clear and then AppendAdditionalText("x"), the label reads "x".
            string text = "";
            if (OverriddenText != null)
            {
                text = OverriddenText;
            }
            else if (Data != null && !string.IsNullOrEmpty(Data.TextKey))
            {
                if (Data.DynamicInfo != null && Data.DynamicInfo.Length > 0)
                    text = LocalizationManager.Localize(Data.TextKey, Data.DynamicInfo);
                else
                    text = LocalizationManager.Localize(Data.TextKey);
            }

            textRef.text = text + AdditionalText;

            // The font is set even for overridden text, from Data.Type; with no controller, or no
            // font for the current language, the font is left unchanged.
            if (SingletonMonoBehaviour<LocalizationController>.Instance != null && Data != null)
            {
                TMP_FontAsset font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(Data.Type);
                if (font != null)
                    textRef.font = font;
            }
        }
    }
}
