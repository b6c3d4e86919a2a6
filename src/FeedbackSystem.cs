using UnityEngine;

/// <summary>
/// The feedback screen opened from the pause menu.
/// </summary>
public class FeedbackSystem : SingletonMonoBehaviour<FeedbackSystem>
{
    public GameObject Root;

    public void Show(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        Root.SetActive(true);
    }
}
