// Stand-in for NaughtyAttributes: the inspector attributes the game puts on its members (editor-only metadata).
using System;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; private set; }
        public EButtonEnableMode SelectedEnableMode { get; private set; }

        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition { get; private set; }
        public object EnumValue { get; private set; }

        /// <summary>
        /// Only the enum-comparing form exists here; NaughtyAttributes also has a ShowIf that takes
        /// just a condition name.
        /// </summary>
        public ShowIfAttribute(string enumName, object enumValue)
        {
            Condition = enumName;
            EnumValue = enumValue;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ShowNativePropertyAttribute : Attribute
    {
    }
}
