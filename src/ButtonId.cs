using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Routes a menu button press to the matching UIMainMenu action by its ID.
/// </summary>
public class ButtonId : MonoBehaviour
{
    // @enter When you add new options in this enumeration, you must also correctly handle it in the function Click().
    public enum ButtonID
    {
        /// <summary>
        /// IDs are stored by number in serialized data, so new values go at the end to keep
        /// existing buttons mapped.
        /// </summary>
        None = 0,                 // Empty type (used for uninitialized cases).
        MainMenu_Play,
        MainMenu_Creator,
        MainMenu_Credits,
        MainMenu_Options,
        MainMenu_Exit,
        MainMenu_OpenLinkToAllDarkQuests,
    }


    public ButtonID ID;

    public void Click()
    {
        // REMEMBER: You mustn't use UI Button event, because it has many conflict with keyboard and D-Pad of gamepad.

        switch (ID)
        {
            case ButtonID.MainMenu_Play:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnSinglePlayer();
                break;
            }

            case ButtonID.MainMenu_Creator:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnCreator();
                break;
            }

            case ButtonID.MainMenu_Credits:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnCredits();
                break;
            }

            case ButtonID.MainMenu_Options:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnOptions();
                break;
            }

            case ButtonID.MainMenu_Exit:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnExit();
                break;
            }
            case ButtonID.MainMenu_OpenLinkToAllDarkQuests:
            {
                    SingletonMonoBehaviour<UIMainMenu>.Instance.OnLinkToAllDarkQuests();
                break;
            }
        }
    }

}
