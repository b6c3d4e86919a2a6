using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Shows the gamepad highlight or the plain frame for one selectable element.
/// </summary>
public class UIGamepadSelector : MonoBehaviour
{
    public Image Selector;
    public Image Unselected;

    private IEnumerator Start()
    {
        // On a PC with a gamepad, this waits until the player has chosen an input mode before
        // deciding.
        if (SingletonMonoBehaviour<GameBoot>.Instance.GamepadDetectedOnPC())
        {
            // The player is required to select an input mode.
            while (SingletonMonoBehaviour<GameBoot>.Instance.PcInputPreference == GameBoot.PcUserInputPreference.NoDecision)
            {
                yield return new WaitUntil(() => SingletonMonoBehaviour<GameBoot>.Instance.PcInputPreference != GameBoot.PcUserInputPreference.NoDecision);
            }
        }

        // Off the gamepad version the highlight is hidden; the object stays, so SetState can show
        // it again once a gamepad is chosen.
        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            Selector.gameObject.SetActive(false);
        }
    }

    public void SetState(bool isSelected)
    {
        Selector.gameObject.SetActive(isSelected);
        // Unselected is optional; Selector is required.
        if (Unselected)
        {
            Unselected.gameObject.SetActive(!isSelected);
        }
    }

    public bool IsSelected()
    {
        return Selector.gameObject.activeSelf;
    }
}
