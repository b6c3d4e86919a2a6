/*
 * Hides the close button on startup in the gamepad version of the game.
 */
using UnityEngine;

public class UICloseXButton : MonoBehaviour
{
    private void Awake()
    {
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            gameObject.SetActive(false);
        }
    }

}
