/*
 * Shows an attribute roll result. Play activates the object, plays the success or failure sound,
 * shows the red X only on failure and registers in the turn system's active events. Update
 * unregisters and stops the effect once the icon animator's first layer has played through.
 */
using UnityEngine;

public class RollAttributeEffect : IVisualEffect
{
    public GameObject AttributeIcon;
    public GameObject RedXIcon;
    public bool IsSuccess;

    //Sound Effects
    public AudioClip XAppearsSound, NoXSound;

    public float MinimumScale = .9F;
    public float MaximumScale = 1.0f;
    private Color StartColor = new Color(1f, 1f, 1f, 0f);
    public float TestTime = 1f;

    public override void Play()
    {
        gameObject.SetActive(true);
        // IsSuccess must be set before Play, because it picks both the sound and the X.
        if (IsSuccess)
        {
            AudioManager.Instance.PlaySfx(NoXSound, 1.0f);
            if (RedXIcon != null)
                RedXIcon.SetActive(false);
        }
        else
        {
            AudioManager.Instance.PlaySfx(XAppearsSound, 1.0f);
            if (RedXIcon != null)
                RedXIcon.SetActive(true);
        }

        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
    }

    void Update()
    {
        if (AttributeIcon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
            Stop();
        }
    }
}
