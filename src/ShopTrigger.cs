/*
 * Camp object that opens the screen for its ShopTriggerId. Start hides the overhead label and
 * registers a gamepad interactable in the gamepad version. It also sets the label text for
 * Blacksmith and WagonMerchant, using the not-available text in the demo. TriggerNow plays the
 * trigger sound, clears the shop's never-opened flag in the active profile where one exists and
 * shows its screen. Update fades the label in while IsHighlighted is set and out otherwise.
 */
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class ShopTrigger : MonoBehaviour
{
    public ShopTriggerId Id;
    public AudioClip[] OnTriggerSFX;
    public TMP_Text OverheadText;
    /// <summary>
    /// Read every frame by Update to choose the label's fade target.
    /// </summary>
    public bool IsHighlighted = false;

    private void Start()
    {
        OverheadText.alpha = 0f;

        // @InputEcho
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // The component is added at runtime and listed with the camp gamepad input's
            // interactables.
            GamepadInteractable interactable = this.AddComponent<GamepadInteractable>();
            SingletonMonoBehaviour<HeroCampGamepadInput>.Instance.Interactables.Add(interactable);
        }

        // Only Blacksmith and WagonMerchant get a label here; other ids keep the text they already
        // have.
        if (SingletonMonoBehaviour<GameBoot>.Instance.GameBootOption == GameBoot.GameBootOptions.Demo)
        {
            if (Id == ShopTriggerId.Blacksmith)
            {
                OverheadText.GetComponent<LocalizeTextTMP>().UpdateTextAndApply(new TextData("Global.NotAvailableInDemo"));
            }
            else if (Id == ShopTriggerId.WagonMerchant)
            {
                OverheadText.GetComponent<LocalizeTextTMP>().UpdateTextAndApply(new TextData("Global.NotAvailableInDemo"));
            }
        }
        else
        {
            if (Id == ShopTriggerId.Blacksmith)
            {
                OverheadText.GetComponent<LocalizeTextTMP>().UpdateTextAndApply(new TextData("HeroCamp.Tooltip.Blacksmith"));
            }
            else if (Id == ShopTriggerId.WagonMerchant)
            {
                OverheadText.GetComponent<LocalizeTextTMP>().UpdateTextAndApply(new TextData("HeroCamp.Tooltip.WagonMerchant"));
            }
        }
    }

    /// <summary>
    /// The NaughtyAttributes button lets this be triggered from the inspector in both edit and play
    /// mode.
    /// </summary>
    [Button(enabledMode: EButtonEnableMode.Always)]
    public void TriggerNow()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OnTriggerSFX);

        // Elder and Gravedigger show their screens without touching a profile flag; any other id
        // only plays the sound.
        switch (Id)
        {
            case ShopTriggerId.Elder:
                SingletonMonoBehaviour<UIElderScreen>.Instance.Show(true);
                break;

            case ShopTriggerId.Trainer:
                SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TrainerShopNeverOpened = false;
                SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.Show();
                break;

            case ShopTriggerId.Blacksmith:
                SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.BlacksmithShopNeverOpened = false;
                SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.Show();
                break;

            case ShopTriggerId.Alchemist:
                SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AlchemistShopNeverOpened = false;
                SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.Show();
                break;

            case ShopTriggerId.WagonMerchant:
                SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.WagonMerchantShopNeverOpened = false;
                SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.Show();
                break;

            case ShopTriggerId.Gravedigger:
                SingletonMonoBehaviour<UIGravediggerScreen>.Instance.Show(true);
                break;

            default:
                break;
        }
    }

    private void Update()
    {
        float alpha = 0f;
        float speed = 7f;
        if (IsHighlighted)
        {
            alpha = 1f;
            speed = 4.5f;
        }
        // Lerp by deltaTime times speed moves the alpha a fraction of the remaining gap each
        // frame: at 60 fps fading in covers 4.5/60 = 0.075 of the gap, so starting from 0 the
        // first frame gives 0.075. Fading out uses the faster 7.
        OverheadText.alpha = Mathf.Lerp(OverheadText.alpha, alpha, Time.deltaTime * speed);
    }
}
