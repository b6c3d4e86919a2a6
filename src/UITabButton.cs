/*
 * Makes one tab of a group look selected. Every button in AllButtons is first shown unselected and
 * then this one is set selected, so it ends selected even if it is in the list, and the accept
 * sound plays.
 */
using NaughtyAttributes;
using UnityEngine;

public class UITabButton : MonoBehaviour
{
    public UITabButton[] AllButtons;
    public GameObject SelectedImage;
    public GameObject UnSelectedImage;

    public void Select()
    {
        for (int i = 0; i < AllButtons.Length; i++)
        {
            AllButtons[i].SelectedImage.SetActive(false);
            AllButtons[i].UnSelectedImage.SetActive(true);
        }
        SelectedImage.SetActive(true);
        UnSelectedImage.SetActive(false);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectAcceptClip);
    }
}
