// Stand-in for TextMesh Pro (TMPro): text components that hold their text and lay it out into character info, plus input field and dropdown.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int lineNumber;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    public struct TMP_LineInfo
    {
        public float lineHeight;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[1];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tag = new Regex(@"<(/?[A-Za-z][A-Za-z\-]*)(=[^<>]*|\s[^<>]*)?/?>|</>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [NonSerialized] private Material m_fontMaterial;
        [NonSerialized] private TMP_TextInfo m_textInfo;
        [NonSerialized] private bool m_layoutDirty = true;

        public bool enableVertexGradient;
        public HorizontalAlignmentOptions horizontalAlignment = HorizontalAlignmentOptions.Left;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_text == v)
                    return;
                m_text = v;
                m_layoutDirty = true;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public override Color color
        {
            get { return base.color; }
            set
            {
                if (base.color == value)
                    return;
                base.color = value;
                m_layoutDirty = true;
            }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                if (m_fontAsset == value)
                    return;
                m_fontAsset = value;
                m_fontMaterial = null;
                m_layoutDirty = true;
            }
        }

        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null)
                    m_fontMaterial = new Material(m_fontAsset != null && m_fontAsset.material != null ? m_fontAsset.material : material);
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                if (m_fontSize == value)
                    return;
                m_fontSize = value;
                m_layoutDirty = true;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_layoutDirty)
                    GenerateTextInfo();
                return m_textInfo;
            }
        }

        /// <summary>
        /// Both arguments are ignored and the text is always reparsed; here the call only rebuilds
        /// textInfo, whereas TextMesh Pro also rebuilds the mesh and uses ignoreActiveState to let
        /// an inactive object update.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            GenerateTextInfo();
        }

        /// <summary>
        /// Does nothing in this stub, unlike TextMesh Pro, which pushes edited vertex data such as
        /// meshInfo colors to the rendered mesh, so edits to colors32 have no visible effect here.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        private List<char> ParseCharacters(out List<bool> isSprite)
        {
            List<char> chars = new List<char>();
            isSprite = new List<bool>();
            string s = m_text ?? string.Empty;
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == '<')
                {
                    Match m = s_Tag.Match(s, i);
                    if (m.Success && m.Index == i)
                    {
                        string name = m.Groups[1].Value.ToLowerInvariant();
                        // Tags other than sprite and br are dropped with no effect, so rich text
                        // such as color or size tags changes nothing, unlike TextMesh Pro, which
                        // applies them.
                        if (name == "sprite")
                        {
                            chars.Add('\u25A1');
                            isSprite.Add(true);
                        }
                        else if (name == "br")
                        {
                            chars.Add('\n');
                            isSprite.Add(false);
                        }
                        i += m.Length;
                        continue;
                    }
                }
                chars.Add(s[i]);
                isSprite.Add(false);
                i++;
            }
            return chars;
        }

        private void GenerateTextInfo()
        {
            List<bool> isSprite;
            List<char> chars = ParseCharacters(out isSprite);
            if (m_textInfo == null)
                m_textInfo = new TMP_TextInfo();
            TMP_TextInfo info = m_textInfo;
            m_layoutDirty = false;

            // Layout here is fixed-width and reads no font metrics: each character advances half
            // the font size and each line is 1.25 font sizes tall, with no wrapping and
            // horizontalAlignment ignored, whereas TextMesh Pro measures glyphs from the font
            // asset; at size 36 the third character's left edge is 2 × 18 = 36.
            float advance = m_fontSize * 0.5f;
            float lineHeight = m_fontSize * 1.25f;
            int count = chars.Count;
            int lineNumber = 0;
            int column = 0;
            int visible = 0;
            info.characterCount = count;
            info.characterInfo = new TMP_CharacterInfo[count];

            for (int i = 0; i < count; i++)
            {
                char ch = chars[i];
                float top = -lineNumber * lineHeight;
                float left = column * advance;
                TMP_CharacterInfo ci = new TMP_CharacterInfo();
                ci.character = ch;
                ci.lineNumber = lineNumber;
                ci.isVisible = isSprite[i] || !char.IsWhiteSpace(ch);
                ci.bottomLeft = new Vector3(left, top - lineHeight, 0f);
                ci.topRight = new Vector3(left + advance, top, 0f);
                ci.bottomRight = new Vector3(left + advance, top - lineHeight, 0f);
                if (ci.isVisible)
                {
                    ci.vertexIndex = visible * 4;
                    visible++;
                }
                info.characterInfo[i] = ci;
                column++;
                if (ch == '\n')
                {
                    lineNumber++;
                    column = 0;
                }
            }

            info.lineCount = count == 0 ? 0 : (chars[count - 1] == '\n' ? lineNumber : lineNumber + 1);
            info.lineInfo = new TMP_LineInfo[Math.Max(1, info.lineCount)];
            for (int i = 0; i < info.lineInfo.Length; i++)
                info.lineInfo[i].lineHeight = lineHeight;

            Color32[] colors = new Color32[visible * 4];
            // Every vertex takes the component color and enableVertexGradient is ignored, unlike
            // TextMesh Pro.
            Color32 c32 = color;
            for (int i = 0; i < colors.Length; i++)
                colors[i] = c32;
            info.meshInfo = new TMP_MeshInfo[1];
            info.meshInfo[0].colors32 = colors;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [NonSerialized] private bool m_IsFocused;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (m_Text == v)
                return;
            m_Text = v;
            if (m_TextComponent != null)
                m_TextComponent.text = v;
            if (sendCallback)
                onValueChanged.Invoke(m_Text);
        }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                if (m_TextComponent != null)
                    m_TextComponent.text = m_Text;
            }
        }

        public TMP_FontAsset fontAsset
        {
            get { return m_TextComponent != null ? m_TextComponent.font : null; }
            set
            {
                if (m_TextComponent != null)
                    m_TextComponent.font = value;
            }
        }

        public bool isFocused
        {
            get { return m_IsFocused; }
        }

        /// <summary>
        /// Focus is only a flag here: no caret is shown and no keystrokes edit the text, unlike
        /// TextMesh Pro's input field.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_IsFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_IsFocused)
                return;
            m_IsFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private bool m_MultiSelect;

        public TMP_Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public bool MultiSelect
        {
            get { return m_MultiSelect; }
            set { m_MultiSelect = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            int v = input;
            if (!m_MultiSelect)
                v = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == v)
                return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
                onValueChanged.Invoke(m_Value);
        }

        /// <summary>
        /// Only the caption text is set and an option's image is never shown, unlike TextMesh Pro's
        /// dropdown, which also updates its caption image.
        /// </summary>
        public void RefreshShownValue()
        {
            OptionData data = null;
            if (!m_MultiSelect && m_Options.Count > 0)
                data = m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)];
            if (captionText != null)
                captionText.text = data != null && data.text != null ? data.text : string.Empty;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
                m_Options.Add(new OptionData(options[i]));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
