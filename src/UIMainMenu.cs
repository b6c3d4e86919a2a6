/*
 * Drives the main menu, whose buttons are world objects hit by a mouse raycast rather than UI
 * widgets. Update fades every menu label toward its highlight or normal color, and fades the link
 * button's highlight image toward visible or clear. It then picks the hovered button and clicks it
 * on left mouse down. The On... methods are button handlers that open other screens, open a web
 * page in the Steam overlay, or quit.
 */
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIMainMenu : SingletonMonoBehaviour<UIMainMenu>
{
    public AudioClip[] LaughtAtStart;
    public float ColorChangeSpeed = 5f;
    public GameObject MainMenuRoot;
    public Color HighlightedTextColor;
    public Color OriginalTextColor;
    public List<TMP_Text> UnhighlightTexts = new List<TMP_Text>();
    public TMP_Text OpenLinkButtonRef;
    public SpriteRenderer OpenLinkButtonHighlightImageRef;

    static bool IsFirstTimeGameBoot = true;

    [Header("Debug")]
    public TMP_Text HighlightedText;

    protected override void Awake()
    {
        base.Awake();

        // Seeds the game's RNG afresh on each menu load; the integer Random.Range excludes its
        // maximum, so seeds lie in 0 to int.MaxValue-2.
        RNG.Initialize(Random.Range(0, int.MaxValue-1));
    }

    void Start()
    {
		if (IsFirstTimeGameBoot)
        {
            IsFirstTimeGameBoot = false;
        }
    }

    void Update()
    {
        // Gradually transform text color into default state when not selected
        foreach (TMP_Text item in UnhighlightTexts)
        {
            var targetColor = OriginalTextColor;
            if (HighlightedText)
            {
                if (HighlightedText == item)
                {
                    targetColor = HighlightedTextColor;
                }
            }

            // With speed 5 at 60 fps, each label moves about 8% of the way per frame, so color
            // changes fade in over several frames.
            item.color = Color.Lerp(item.color, targetColor, Time.deltaTime * ColorChangeSpeed);
        }

        // Open link button image
        {
            var targetColor = OpenLinkButtonHighlightImageRef.color;
            targetColor.a = 0f;

            if (HighlightedText)
            {
                if (HighlightedText == OpenLinkButtonRef)
                {
                    targetColor.a = 1f;
                }
            }

            OpenLinkButtonHighlightImageRef.color = Color.Lerp(OpenLinkButtonHighlightImageRef.color, targetColor, Time.deltaTime * ColorChangeSpeed);
        }

        // While a UI screen is open or the mouse is over UI, HighlightedText keeps its last value.
        if (Helper.IsAnyUIScreenActive())
        {
            return;
        }

        if (Helper.IsMouseOverUI())
        {
            return;
        }

        RaycastHit raycast;
        // A left click on a collider carrying ButtonId triggers its Click; hovering any such
        // collider highlights the TMP_Text inside it.
        if (Physics.Raycast(WorldCameraManager.Instance.CameraRef.ScreenPointToRay(Input.mousePosition), out raycast, float.MaxValue))
        {
            var btnComponent = raycast.collider.GetComponent<ButtonId>();
            if (Input.GetMouseButtonDown(0))
            {
                if (btnComponent != null)
                {
                    btnComponent.Click();
                }
            }

            if (btnComponent)
            {
                this.HighlightedText = btnComponent.GetComponentInChildren<TMP_Text>();
            }
            else
            {
                this.HighlightedText = null;
            }
        }
        else
        {
            this.HighlightedText = null;
        }
    }

    public void OnSinglePlayer()
    {
        SingletonMonoBehaviour<UIProfiles>.Instance.Show();
    }

    public void OnCreator()
    {
        SingletonMonoBehaviour<UICreatorMaps>.Instance.Show(true);
    }

    public void OnCredits()
    {
    }

    public void OnOptions()
    {
        SingletonMonoBehaviour<OptionsManager>.Instance.Show();
    }

    public void OnLinkToAllDarkQuests()
    {
        Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/bundle/32515");
    }

    public void OnExit()
    {
        Application.Quit();
    }
}
