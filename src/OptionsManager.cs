/*
 * Drives an options screen with two layouts: a keyboard-and-mouse layout of tabbed dropdowns and
 * sliders, and a gamepad or mobile layout of horizontal carousels that the player steps through
 * with hotkeys as a scrolling list. The static LoadResolutions groups the screen's resolutions by
 * refresh rate, and Awake starts a coroutine that waits for those groups before it fills the
 * resolution, refresh-rate and language choices; Awake also binds each control to a handler. Show
 * picks the layout, rebuilds both navigations, and loads current values from GameSettings, the
 * screen and the camera into the controls without firing their callbacks, then fades the root in.
 * The handlers write into GameSettings.Options or apply directly to Screen, QualitySettings or the
 * camera, and both layouts share them, so either layout reaches the same state. Hide saves the
 * settings and fades out.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Assets.SimpleLocalization.Scripts;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

using TMPro;

public class OptionsManager : SingletonMonoBehaviour<OptionsManager>
{

	/// <summary>
	/// Holds the resolutions that share one refresh rate. LoadResolutions builds these groups, and
	/// the refresh-rate choices and the resolution lookups index into them.
	/// </summary>
	public class ResolutionWithRefreshrateData
	{
		public RefreshRate RefreshRate;
		public List<Resolution> AvailableResolutions = new List<Resolution>();
	}

	/// <summary>
	/// Filled by LoadResolutions. After it runs, index 0 is the group whose rate matches the
	/// current screen rate, if such a group exists. The resolution choices come from that group
	/// only, and the refresh-rate dropdown index equals the position in this list.
	/// InitializeWithDelay treats a non-empty list as the signal that loading is done.
	/// </summary>
	public static List<ResolutionWithRefreshrateData> AvailableRefreshRateGroups = new List<ResolutionWithRefreshrateData>();
	
	
	public Volume PostProcessor;

	[SerializeField] GameObject _root;
	[SerializeField] Transform _tabButtonsRoot;
	[SerializeField] Transform _rootPC;
	[SerializeField] Transform _rootGamepad;
	[SerializeField] Transform _gamepadTabsRoot;
	[SerializeField] TMP_Text ConsoleButtons;
	[SerializeField] GameObject _closeButton_X;
	/// <summary>
	/// The console and PC arrays are activated only in gamepad mode, and the mobile array only on
	/// mobile. They are activated before navigation is rebuilt, because navigation collects only
	/// active rows.
	/// </summary>
	[SerializeField] GameObject[] _gamepadOptionsFor_Consoles;
	[SerializeField] GameObject[] _gamepadOptionsFor_PC;
	[SerializeField] GameObject[] _mobileOptions;

	/// <summary>
	/// Dropdowns and sliders of the keyboard-and-mouse layout. Each one shares its handler with the
	/// matching carousel or slider of the gamepad layout further down.
	/// </summary>
	[Header("Localized Keyboard Mouse Refs")]
	[SerializeField] UIOptions_Dropdown _language_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _displayMode_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _resolution_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _vSync_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _refreshRate_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _antialiasing_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _screenShake_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _confirmPath_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _showWalkPathRadius_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _cardVisibilityHeight_KeyboardMouse;
	[SerializeField] UIOptions_Dropdown _cameraAutoFocus_KeyboardMouse;

	[SerializeField] Slider _master_KeyboardMouse;
	[SerializeField] Slider _music_KeyboardMouse;
	[SerializeField] Slider _sfx_KeyboardMouse;
	[SerializeField] Slider _voices_KeyboardMouse;
	[SerializeField] Slider _footsteps_KeyboardMouse;

	[Header("String Carousel Refs")]
	[SerializeField] UIOptions_Carousel_StringChoices _resolution;

	[Header("String with Font Carousel Refs")]
	[SerializeField] UIOptions_Carousel_StringWithFontChoices _language;

	[Header("Localized Choices Carousel Refs")]
	[SerializeField] UIOptions_Carousel_LocalizedChoices _vSync;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _displayMode;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _antialiasing;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _screenShake;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _rumble;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _movementMode;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _musicToggle;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _sfxToggle;
	[SerializeField] UIOptions_Carousel_LocalizedChoices _cameraAutoFocus;

	[Header("Slider Refs")]
	[SerializeField] UIOptions_Slider _master;
	[SerializeField] UIOptions_Slider _music;
	[SerializeField] UIOptions_Slider _sfx;
	[SerializeField] UIOptions_Slider _voices;
	[SerializeField] UIOptions_Slider _footsteps;

	[Header("Button Refs")]
	[SerializeField] UIOptions_Button _switchSpecialButton;

	[Header("Gamepad Headers")]
	[SerializeField] GameObject _gamepadHeader_Game;
	[SerializeField] GameObject _gamepadHeader_Audio;
	[SerializeField] GameObject _gamepadHeader_Graphics;


	/// <summary>
	/// Runtime navigation state for the gamepad list, exposed in the inspector.
	/// UpdateNavigation_Gamepad rebuilds it, and OnButtonDown moves the selection and the visible
	/// window.
	/// </summary>
	[Header("Debug")]
	[SerializeField] int _currentTabIndex;
	[SerializeField] Transform _currentTabGamepad;
	/// <summary>
	/// Rows of the current gamepad tab, in child order. An entry is null when an active child has
	/// no UIHorizontalOptions; navigation and Update skip those entries.
	/// </summary>
	[SerializeField] private List<UIHorizontalOptions> _currentGamepadOptions = new List<UIHorizontalOptions>();
	[SerializeField] int _selectedIndex;
	/// <summary>
	/// Inclusive row indices of the visible window. The top index also selects the entry of
	/// _scrollPositions that the panel is animated to.
	/// </summary>
	[SerializeField] int _visibleUIOptionsIndex_bottom;
	[SerializeField] int _visibleUIOptionsIndex_top;
	[SerializeField] float _distanceBetweenScrollPositions;
	/// <summary>
	/// Panel Y positions, one for each possible top row. Entry i is the first position plus i
	/// steps.
	/// </summary>
	[SerializeField] float[] _scrollPositions;

	/// <summary>
	/// Maximum number of rows the gamepad window shows at once.
	/// </summary>
	private const int NUMBER_OF_VISIBLE_UIOPTIONS = 6;

	/// <summary>
	/// Set after the first mobile Show, so the multiplicative scale-ups are applied only once.
	/// </summary>
	private bool _mobileLayoutScaled;

	/// <summary>
	/// Reads Screen.resolutions and appends each one to the group whose refresh-rate value matches
	/// exactly, creating a new group when none matches. For example, modes at 60 and 144 Hz give
	/// two groups. Reversing the array first means each group lists its resolutions in the opposite
	/// order to the one Screen.resolutions returns.
	/// </summary>
	public static void LoadResolutions()
	{
		var resolutions = Screen.resolutions;
		Debug.Log($"Found {resolutions.Length} resolutions");
		System.Array.Reverse(resolutions);

		for (int i = 0; i < resolutions.Length; i++)
		{
			int groupIndex = -1;
			for (int j = 0; j < AvailableRefreshRateGroups.Count; j++)
			{
				if (AvailableRefreshRateGroups[j].RefreshRate.value == resolutions[i].refreshRateRatio.value)
				{
					groupIndex = j;
					break;
				}
			}
			if (groupIndex == -1)
			{
				ResolutionWithRefreshrateData d = new ResolutionWithRefreshrateData();
				d.RefreshRate = resolutions[i].refreshRateRatio;
				d.AvailableResolutions.Add(resolutions[i]);

				AvailableRefreshRateGroups.Add(d);
			}
			else
			{
				AvailableRefreshRateGroups[groupIndex].AvailableResolutions.Add(resolutions[i]);
			}
		}

		// Moves the group that matches the running refresh rate to the front. The resolution
		// choices are built from group 0, so they then list modes available at the current rate.
		var screenCurrentRefreshRate = Screen.currentResolution.refreshRateRatio;
		
		for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
		{
			if (AvailableRefreshRateGroups[i].RefreshRate.value == screenCurrentRefreshRate.value)
			{
				var savedGroup = AvailableRefreshRateGroups[i];
				AvailableRefreshRateGroups.RemoveAt(i);
				AvailableRefreshRateGroups.Insert(0, savedGroup);
				break;
			}
		}

		// Starts at 1, so group 0 is kept however small it is. The other groups are dropped when
		// they have fewer than 3 resolutions. The i-- rechecks the group that has shifted into
		// slot i; for example, [60:10, 75:1, 144:5] becomes [60:10, 144:5].
		for (int i = 1; i < AvailableRefreshRateGroups.Count; i++)
		{
			if (AvailableRefreshRateGroups[i].AvailableResolutions.Count < 3)
			{
				AvailableRefreshRateGroups.RemoveAt(i);
				i--;
			}
		}
	}




	/// <summary>
	/// Number of rows that fit in the window: 6 when the tab has 10 rows, 4 when it has only 4.
	/// </summary>
	private int _currentlyVisibleOptions => Mathf.Min(NUMBER_OF_VISIBLE_UIOPTIONS, _currentGamepadOptions.Count);

	protected override void Awake()
	{
		base.Awake();

		// Records the root's child states once, so PrepareToFadeIn in Show can restore them before
		// each fade-in. CachedStoredObjects is a field initializer, so it already exists by the
		// time Awake runs.
		_root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_root, CachedStoredObjects);

		_switchSpecialButton.gameObject.SetActive(false);

		// The choice lists are filled later by the coroutine, while the callbacks are wired at
		// once, in the same frame.
		StartCoroutine(InitializeWithDelay());

		AssignConfirmEvents();
	}

	/// <summary>
	/// WaitWhile re-checks the condition every frame. If the groups stay empty, the coroutine never
	/// continues, so the language choices are not filled either.
	/// </summary>
	private IEnumerator InitializeWithDelay()
	{
		// wait until a loading controller finishes preparing available refresh rates
		yield return new WaitWhile(() => { return AvailableRefreshRateGroups.Count == 0; });

		// then
		if (AvailableRefreshRateGroups.Count > 0)
		{
			InitializeUI_Resolutions();
			InitializeUI_RefreshRates();

		}
		InitializeUI_Languages();

	}

	/// <summary>
	/// On mobile the isGamepad argument is ignored: the gamepad root is always used, and the
	/// keyboard layout, tab buttons and hint text are hidden.
	/// </summary>
	void ActivatePCOrGamepadOptions(bool isGamepad)
	{
		if (GameBoot.IsRunningOnMobile())
		{
			_rootPC.gameObject.SetActive(false);
			_tabButtonsRoot.gameObject.SetActive(false);
			ConsoleButtons.gameObject.SetActive(false);

			_rootGamepad.gameObject.SetActive(true);
			// Multiplies the current scale, so it is applied only on the first Show on mobile.
			if (!_mobileLayoutScaled)
			{
				_rootGamepad.localScale *= 1.2f;
			}
			// The panel is placed 180 units down on every mobile Show, while the scaling below is
			// applied only once.
			_rootGamepad.GetComponent<RectTransform>().anchoredPosition = Vector3.down * 180f;
			
			for (int i = 0; i < _mobileOptions.Length; i++)
			{
				_mobileOptions[i].SetActive(true);
				var et = _mobileOptions[i].GetComponentsInChildren<UnityEngine.EventSystems.EventTrigger>();

				for (int j = 0; j < et.Length; j++)
				{
					var temp = et[j].transform.localScale;
					// Event trigger children are enlarged 1.75x only on the first Show.
					if (!_mobileLayoutScaled)
					{
						temp *= 1.75f;
					}
					// After the first Show the scale is written back unchanged.
					et[j].transform.localScale = temp;
				}
				
			}
			_mobileLayoutScaled = true;
			

		}
		else
		{
			// The hint text and gamepad root follow the gamepad flag, and the PC root and tab
			// buttons take the opposite state.
			ConsoleButtons.gameObject.SetActive(isGamepad);
			_rootGamepad.gameObject.SetActive(isGamepad);

			_rootPC.gameObject.SetActive(!isGamepad);
			_tabButtonsRoot.gameObject.SetActive(!isGamepad);

			// The close button is turned on first and then hidden again in gamepad mode, so it
			// ends up visible only in keyboard mode.
			_closeButton_X.SetActive(true);

			if (isGamepad)
			{
				_closeButton_X.SetActive(false);

				GameObject[] options = null;

				// On consoles the graphics header is hidden as well, and the console option set is
				// enabled instead of the PC one. These rows are only switched on here, never off.
				if (GameBoot.IsRunningOnConsole())
				{
					options = _gamepadOptionsFor_Consoles;
					_gamepadHeader_Graphics.SetActive(false);
				}
				else
				{
					options = _gamepadOptionsFor_PC;
				}
				
				for (int i = 0; i < options.Length; i++)
				{
					options[i].SetActive(true);
				}
			}
			
		}
		// Runs in every branch, so the rumble carousel is hidden in every layout.
		_rumble.gameObject.SetActive(false);
	}

	/// <summary>
	/// The array is sized by the enum count and each entry is stored at its enum value, so a choice
	/// index equals the SupportedLanguages value. OnLanguageChange and UILoad_Language rely on this
	/// when they cast between the two.
	/// </summary>
	void InitializeUI_Languages()
	{
		(string, TMP_FontAsset)[] fonts = new (string, TMP_FontAsset)[Enum.GetValues(typeof(SupportedLanguages)).Length];
		fonts[(int)SupportedLanguages.EN] = ("English", LocalizationController.Instance.GetFont(SupportedLanguages.EN, FontType.Primary));
		fonts[(int)SupportedLanguages.EL] = ("Ελληνικά", LocalizationController.Instance.GetFont(SupportedLanguages.EL, FontType.Primary));
		fonts[(int)SupportedLanguages.FR] = ("Français", LocalizationController.Instance.GetFont(SupportedLanguages.FR, FontType.Primary));
		fonts[(int)SupportedLanguages.IT] = ("Italiano", LocalizationController.Instance.GetFont(SupportedLanguages.IT, FontType.Primary));
		fonts[(int)SupportedLanguages.DE] = ("Deutsch", LocalizationController.Instance.GetFont(SupportedLanguages.DE, FontType.Primary));
		fonts[(int)SupportedLanguages.ES] = ("Español", LocalizationController.Instance.GetFont(SupportedLanguages.ES, FontType.Primary));
		fonts[(int)SupportedLanguages.JA] = ("日本語", LocalizationController.Instance.GetFont(SupportedLanguages.JA, FontType.Primary));
		fonts[(int)SupportedLanguages.KO] = ("한국어", LocalizationController.Instance.GetFont(SupportedLanguages.KO, FontType.Primary));
		fonts[(int)SupportedLanguages.PT] = ("Português", LocalizationController.Instance.GetFont(SupportedLanguages.PT, FontType.Primary));
		fonts[(int)SupportedLanguages.RU] = ("Русский", LocalizationController.Instance.GetFont(SupportedLanguages.RU, FontType.Primary));
		fonts[(int)SupportedLanguages.ZH_HANS] = ("中文", LocalizationController.Instance.GetFont(SupportedLanguages.ZH_HANS, FontType.Primary));
		fonts[(int)SupportedLanguages.NL] = ("Nederlands", LocalizationController.Instance.GetFont(SupportedLanguages.NL, FontType.Primary));
		fonts[(int)SupportedLanguages.ZH_HANT] = ("繁體中文", LocalizationController.Instance.GetFont(SupportedLanguages.ZH_HANT, FontType.Primary));

		_language.UpdateAvailableChoices(fonts.ToList());
		_language_KeyboardMouse.SetAvailableChoices(fonts.ToList());
	}

	/// <summary>
	/// Labels are rounded to whole hertz, so 59.94 shows as "60 Hz". They are added in group order,
	/// so OnRefreshRateChanged can use the chosen index directly as a group index.
	/// </summary>
	void InitializeUI_RefreshRates()
	{
		List<string> refreshRates = new List<string>();

		for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
		{	
			var refreshText = Mathf.RoundToInt((float)AvailableRefreshRateGroups[i].RefreshRate.value) + " Hz";

			refreshRates.Add(refreshText);
		}
		_refreshRate_KeyboardMouse.SetAvailableChoices(refreshRates);
	}

	/// <summary>
	/// Reads group 0 only, producing labels such as "1920 x 1080". The choice index j is later
	/// looked up again in the same group.
	/// </summary>
	void InitializeUI_Resolutions()  
	{
		List<string> resolutionTexts = new List<string>();

		for (int i = 0; i < AvailableRefreshRateGroups[0].AvailableResolutions.Count; i++)
		{
			var res = AvailableRefreshRateGroups[0].AvailableResolutions[i];
			
			var resText = res.width.ToString() + " x " + res.height.ToString();

			resolutionTexts.Add(resText);
		}
		_resolution.UpdateAvailableChoices(resolutionTexts);
		_resolution_KeyboardMouse.SetAvailableChoices(resolutionTexts);
	}

	/// <summary>
	/// Carousels and dropdowns call Confirm when a choice is applied. The keyboard sliders use
	/// onValueChanged instead, so every slider movement writes the volume at once. Refresh rate,
	/// confirm-path, walk-path radius and card height exist only as dropdowns, and rumble and
	/// movement mode only as carousels.
	/// </summary>
	void AssignConfirmEvents()
	{
		_resolution_KeyboardMouse.Confirm = OnResolutionChanged;
		_resolution.Confirm = OnResolutionChanged;

		_refreshRate_KeyboardMouse.Confirm = OnRefreshRateChanged;

		_displayMode_KeyboardMouse.Confirm = OnDisplayModeChanged;

		_displayMode.Confirm = OnDisplayModeChanged;
		
		_antialiasing.Confirm = OnAntialiasingChanged;
		_antialiasing_KeyboardMouse.Confirm = OnAntialiasingChanged;

		_vSync.Confirm = OnVSyncChanged;
		_vSync_KeyboardMouse.Confirm = OnVSyncChanged;
		
		_language.Confirm = OnLanguageChange;
		_language_KeyboardMouse.Confirm = OnLanguageChange;

		_screenShake.Confirm = OnScreenShakeChanged;
		_screenShake_KeyboardMouse.Confirm = OnScreenShakeChanged;

		_confirmPath_KeyboardMouse.Confirm = OnConfirmPathChanged;
		_showWalkPathRadius_KeyboardMouse.Confirm = OnShowPathRangeChanged;
		_cardVisibilityHeight_KeyboardMouse.Confirm = OnCardsVisibilityHeightChanged;
		
		_cameraAutoFocus_KeyboardMouse.Confirm = OnCameraAutoFocusChanged;
		_cameraAutoFocus.Confirm = OnCameraAutoFocusChanged;

		_rumble.Confirm = OnRumbleChanged;
		_movementMode.Confirm = OnMovementModeChanged;

		_master.Confirm = OnMasterChanged;
		_master_KeyboardMouse.onValueChanged.AddListener(OnMasterChanged);

		_music.Confirm = OnMusicChanged;
		_music_KeyboardMouse.onValueChanged.AddListener(OnMusicChanged);
		_musicToggle.Confirm = OnMusicToggleChanged;

		_sfx.Confirm = OnSFXChanged;
		_sfx_KeyboardMouse.onValueChanged.AddListener(OnSFXChanged);
		_sfxToggle.Confirm = OnSfxToggleChanged;

		_voices.Confirm = OnVoicesChanged;
		_voices_KeyboardMouse.onValueChanged.AddListener(OnVoicesChanged);

		_footsteps.Confirm = OnFootStepsChanged;
		_footsteps_KeyboardMouse.onValueChanged.AddListener(OnFootStepsChanged);

		_switchSpecialButton.Confirm = OnSwitchController;
	}


	void UILoad_ALL()
	{
		UILoad_AudioSettings();

		UILoad_Graphics();

		UILoad_Language();

		UILoad_GamepadSettings();
	}

	void UILoad_GamepadSettings()
	{
		// The enum is cast straight to an index, so the enum values must equal the carousel's
		// choice positions.
		_rumble.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.Rumble;

		_movementMode.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.MovementMode;
	}
	void UILoad_AudioSettings()
	{
		// SetValueWithoutNotify keeps the keyboard slider from calling OnMasterChanged while it is
		// being loaded, which would write the same value back.
		_master.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MasterVolumeStep);
		_master_KeyboardMouse.SetValueWithoutNotify(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MasterVolumeStep);

		_music.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolumeStep);
		_music_KeyboardMouse.SetValueWithoutNotify(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolumeStep);
		_musicToggle.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicToggle;
		
		_sfx.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolumeStep);
		_sfx_KeyboardMouse.SetValueWithoutNotify(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolumeStep);
		_sfxToggle.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SfxToggle;
		
		_voices.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.VoiceStep);
		_voices_KeyboardMouse.SetValueWithoutNotify(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.VoiceStep);
		
		_footsteps.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.FootStepsStep);
		_footsteps_KeyboardMouse.SetValueWithoutNotify(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.FootStepsStep);
	}

	void UILoad_Graphics()
	{
		// Selects the refresh-rate entry of the group that matches the current rate, then the
		// resolution entry from group 0 with the same width and height. If the current rate has no
		// group, for example because it was pruned, neither control is updated. If the resolution
		// is not in group 0, only the refresh rate is updated.
		if (AvailableRefreshRateGroups.Count > 0)
		{
			for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
			{
				var refreshRateObj = AvailableRefreshRateGroups[i];
				if (refreshRateObj.RefreshRate.value == Screen.currentResolution.refreshRateRatio.value)
				{
					_refreshRate_KeyboardMouse.SetCurrentChoiceWithoutNotify(i);
					
					// The resolution choices are built from group 0, so the index is found there.
					for (int j = 0; j < AvailableRefreshRateGroups[0].AvailableResolutions.Count; j++)
					{
						var currentResolution = AvailableRefreshRateGroups[0].AvailableResolutions[j];
						if (currentResolution.width == Screen.currentResolution.width)
						{
							if (currentResolution.height == Screen.currentResolution.height)
							{
								_resolution.SelectedIndex = j;
								_resolution_KeyboardMouse.SetCurrentChoiceWithoutNotify(j);

								break;
							}
						}
					}
					break;
				}
			}
		}
		
		
		// Antialiasing is read from the world camera's URP data, not from GameSettings.
		// OnAntialiasingChanged writes both, so the two normally agree.
		var cam = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.gameObject.GetComponent<UniversalAdditionalCameraData>();
		_antialiasing.SelectedIndex = (int)cam.antialiasing;
		_antialiasing_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)cam.antialiasing);

		// The vSync choice index equals QualitySettings.vSyncCount: 0 is off, and 1 means every
		// vertical blank.
		_vSync.SelectedIndex = QualitySettings.vSyncCount;
		_vSync_KeyboardMouse.SetCurrentChoiceWithoutNotify(QualitySettings.vSyncCount);

		// The display-mode index is the FullScreenMode value, so the choices must follow that
		// enum's order.
		_displayMode.SelectedIndex = (int)Screen.fullScreenMode;
		_displayMode_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)Screen.fullScreenMode);

		// The refresh-rate dropdown is shown only in exclusive fullscreen, and only while the
		// keyboard display-mode dropdown is active, that is, in the keyboard layout.
		if (_displayMode_KeyboardMouse.gameObject.activeSelf)
		{
			_refreshRate_KeyboardMouse.gameObject.SetActive(Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen);
		}
		
		_screenShake.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.ScreenShake;
		_screenShake_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.ScreenShake);
		_confirmPath_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.ConfirmWalkPath);
		_showWalkPathRadius_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.ShowWalkPathRadius);
		_cardVisibilityHeight_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CardsVisibilityHeight);
		_cameraAutoFocus_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraAutoFocus);

		_cameraAutoFocus.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraAutoFocus;
	}

	void UILoad_Language()
	{
		// The current language code string is parsed into SupportedLanguages, and its integer
		// value is the choice index built in InitializeUI_Languages.
		_language.SelectedIndex = (int)Helper.StringToEnum<SupportedLanguages>(LocalizationManager.Language);
		_language_KeyboardMouse.SetCurrentChoiceWithoutNotify((int)Helper.StringToEnum<SupportedLanguages>(LocalizationManager.Language));
	}

	/// <summary>
	/// The index is cast to URP's AntialiasingMode, then stored in the settings and applied to the
	/// world camera.
	/// </summary>
	public void OnAntialiasingChanged(int antiAliasingModeIndex)
	{
		var temp = (AntialiasingMode)antiAliasingModeIndex;

		Debug.Log($"Antialising changed to: {temp.ToString()}");

		SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Antialiasing = temp;
		SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.gameObject.GetComponent<UniversalAdditionalCameraData>().antialiasing = temp;
	}

	public void OnRumbleChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.Rumble = (ToggleOption)newOnOffIndex;
	}

	public void OnMovementModeChanged(int newMovementModeIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.MovementMode = (GamepadMovementType)newMovementModeIndex;
		Debug.Log($"Movement Mode changed to: {SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.MovementMode.ToString()}");
	}

	public void OnScreenShakeChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.ScreenShake = (ToggleOption)newOnOffIndex;
	}

	public void OnConfirmPathChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.ConfirmWalkPath = (ToggleOption)newOnOffIndex;
	}

	public void OnShowPathRangeChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.ShowWalkPathRadius = (ToggleOption)newOnOffIndex;
	}

	public void OnCameraAutoFocusChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraAutoFocus = (ToggleOption)newOnOffIndex;
	}

	public void OnCardsVisibilityHeightChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CardsVisibilityHeight = (CardsVisibilityHeightMode)newOnOffIndex;
	}


	public void OnMusicToggleChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicToggle = (ToggleOption)newOnOffIndex;
	}

	public void OnMasterChanged(float newVolume)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MasterVolumeStep = newVolume;
	}

	public void OnMusicChanged(float newMusicVolume)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolumeStep = newMusicVolume;
	}

	public void OnSfxToggleChanged(int newOnOffIndex)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SfxToggle = (ToggleOption)newOnOffIndex;
	}

	public void OnSFXChanged(float newSfxVolume)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolumeStep = newSfxVolume;
	}

	public void OnVoicesChanged(float newSfxVolume)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.VoiceStep = newSfxVolume;
	}

	public void OnFootStepsChanged(float newSfxVolume)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.FootStepsStep = newSfxVolume;
	}

	/// <summary>
	/// Keeps the current width, height and refresh rate and changes only the fullscreen mode. The
	/// refresh-rate dropdown is then shown or hidden with the same rule as UILoad_Graphics.
	/// </summary>
	public void OnDisplayModeChanged(int newDisplayMode)
	{
		var temp = (FullScreenMode)newDisplayMode;

		Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, temp, Screen.currentResolution.refreshRateRatio);
		

		if (_displayMode_KeyboardMouse.gameObject.activeSelf)
		{
			_refreshRate_KeyboardMouse.gameObject.SetActive(temp == FullScreenMode.ExclusiveFullScreen);
		}

		Debug.Log("OnDisplayModeChanged: " + temp.ToString());
		Debug.Log($"OnDisplayModeChanged: {Screen.currentResolution.width}x{Screen.currentResolution.height}x{Screen.currentResolution.refreshRateRatio.value}");
	}

	/// <summary>
	/// The index is resolved in group 0, since the choices come from there. The refresh rate passed
	/// on is that of the group matching the current rate, so the rate does not change. When no
	/// group matches the current rate, nothing is applied.
	/// </summary>
	public void OnResolutionChanged(int newResolutionIndex)
	{
		if (AvailableRefreshRateGroups.Count > 0)
		{
			for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
			{
				// Index is resolved against group 0, which feeds the choices; the current
				// refresh rate group supplies the rate.
				if (AvailableRefreshRateGroups[i].RefreshRate.value == Screen.currentResolution.refreshRateRatio.value)
				{
					var res = AvailableRefreshRateGroups[0].AvailableResolutions[newResolutionIndex];
					Debug.Log($"OnResolutionChanged: {res.width}x{res.height}x{Screen.currentResolution.refreshRateRatio.value}");
					Screen.SetResolution(res.width, res.height, Screen.fullScreenMode, AvailableRefreshRateGroups[i].RefreshRate);
					return;
				}
			}
		}
	}

	/// <summary>
	/// The dropdown index is used directly as a group index, and width and height stay at the
	/// current resolution. The log reads Screen.currentResolution right after the call.
	/// </summary>
	public void OnRefreshRateChanged(int newRefreshRateIndex)
	{
		if (AvailableRefreshRateGroups.Count > 0)
		{
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, Screen.fullScreenMode, AvailableRefreshRateGroups[newRefreshRateIndex].RefreshRate);
		}
		Debug.Log("Refresh rate changed to: " + Screen.currentResolution.refreshRateRatio.ToString());
	}

	/// <summary>
	/// Stores the new count in the settings and applies it to QualitySettings at once.
	/// </summary>
	public void OnVSyncChanged(int newValue)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.VSyncCount = newValue;
		QualitySettings.vSyncCount = newValue;
		Debug.Log("VSync changed to: " + QualitySettings.vSyncCount.ToString());
	}

	/// <summary>
	/// Stores and applies the language, then rebuilds the gamepad hint, whose font depends on the
	/// current language. Finally it marks that the user chose a language.
	/// </summary>
	public void OnLanguageChange(int newLanguage)
	{
		SingletonMonoBehaviour<GameSettings>.Instance.Options.Language = (SupportedLanguages)newLanguage;
		SingletonMonoBehaviour<LocalizationController>.Instance.SetLocalization((SupportedLanguages)newLanguage);
		SetConsoleButtons();
		Debug.Log("change lang");
		SingletonMonoBehaviour<GameSettings>.Instance.Options.UserHasChangeLanguage = true;
	}

	public void OnSwitchController()
	{
	}

	

	/// <summary>
	/// The root's own active flag is the visibility state. Show sets it, and Hide leaves it to the
	/// fader.
	/// </summary>
	public bool IsVisible()
	{
		return _root.activeSelf;
	}

	/// <summary>
	/// Kills any running scroll tween by its id "MovingPanel" before resetting the panel to the
	/// first scroll position; otherwise the tween could move the panel after the reset. It then
	/// saves the settings and sets PauseMenuModifier to 1.
	/// </summary>
	public void Hide()
	{

		DOTween.Kill("MovingPanel");
		_currentTabGamepad.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _scrollPositions[0]);

		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectAcceptClip);
		SingletonMonoBehaviour<GameSettings>.Instance.Save();
		SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier = 1f;

		_root.GetComponent<UIScreenFader>().FadeOut();
	}

	/// <summary>
	/// Order matters here. Rows are activated first, because UpdateNavigation_Gamepad collects only
	/// active children. SetConsoleButtons reads the row that navigation just selected. Values are
	/// loaded before the fade-in.
	/// </summary>
	public void Show()
	{
		ActivatePCOrGamepadOptions(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion());

		UpdateNavigation_PC();
		UpdateNavigation_Gamepad();

		SetConsoleButtons();
		UILoad_ALL();
		
		_root.SetActive(true);

		_root.GetComponent<UIScreenFader>().PrepareToFadeIn(_root, CachedStoredObjects);
		_root.GetComponent<UIScreenFader>().FadeIn();
	}

	/// <summary>
	/// Filled in Awake and reused by every Show.
	/// </summary>
	private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

	/// <summary>
	/// Runs only while the hint text is active, which means a non-mobile gamepad layout. Rows that
	/// apply on left or right show only Back; other rows show Apply and Back. Both read the
	/// selected row, so _currentGamepadOptions must hold it.
	/// </summary>
	void SetConsoleButtons()
	{
		if (ConsoleButtons.gameObject.activeSelf)
		{
			ConsoleButtons.font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);

			if (_currentGamepadOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
			{
				ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.B_or_CIRCLE }, new string[] { LocalizationController.Instance.GLW_Back.TextKey });
			}
			else
			{
				ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS, GamepadButtonId.B_or_CIRCLE }, new string[] { LocalizationController.Instance.GLW_Apply.TextKey, LocalizationController.Instance.GLW_Back.TextKey });
			}
			
		}
	}

	/// <summary>
	/// Re-applies the highlight every frame from _selectedIndex, skipping null rows. On mobile
	/// every row is shown unselected.
	/// </summary>
	void Update()
	{
		if (GameBoot.IsRunningOnMobile())
		{
			for (int i = 0; i < _currentGamepadOptions.Count; i++)
			{
				if (_currentGamepadOptions[i] == null)
					continue;

				_currentGamepadOptions[i].SetToUnselected();
			}
			return;
		}

		// handle visual selections
		for (int i = 0; i < _currentGamepadOptions.Count; i++)
		{
			if (_currentGamepadOptions[i] == null)
				continue;

			if (i == _selectedIndex)
			{
				_currentGamepadOptions[_selectedIndex].SetToSelected();
			}
			else
			{
				_currentGamepadOptions[i].SetToUnselected();
			}
		}
	}

	/// <summary>
	/// The same tab index also picks the gamepad tab, but the gamepad navigation is rebuilt only on
	/// the next Show.
	/// </summary>
	public void OnTabSelected_KeyboardMouse(int childIndex)
	{
		_currentTabIndex = childIndex;
		UpdateNavigation_PC();
	}

	/// <summary>
	/// Hides every child, then shows the one at _currentTabIndex, which must be a valid child
	/// index.
	/// </summary>
	void UpdateNavigation_PC()
	{
		for (int i = 0; i < _rootPC.childCount; i++)
		{
			_rootPC.GetChild(i).gameObject.SetActive(false);
		}

		_rootPC.GetChild(_currentTabIndex).gameObject.SetActive(true);
	}
	/// <summary>
	/// Shows only the current tab and collects its active children as rows. The selection starts at
	/// the first non-null row; if every row is null, _selectedIndex keeps its previous value.
	/// </summary>
	void UpdateNavigation_Gamepad()
	{
		for (int i = 0; i < _gamepadTabsRoot.childCount; i++)
		{
			_gamepadTabsRoot.GetChild(i).gameObject.SetActive(false);
		}

		_currentTabGamepad = _gamepadTabsRoot.GetChild(_currentTabIndex);
		_currentTabGamepad.gameObject.SetActive(true);


		_currentGamepadOptions.Clear();
		for (int i = 0; i < _currentTabGamepad.childCount; i++)
		{
			if (_currentTabGamepad.GetChild(i).gameObject.activeSelf)
			{
				_currentGamepadOptions.Add(_currentTabGamepad.GetChild(i).GetComponent<UIHorizontalOptions>());
			}
		}

		// to be sure that nothing was inactive
		for (int i = 0; i < _currentGamepadOptions.Count; i++)
		{
			if (_currentGamepadOptions[i] != null)
			{
				_selectedIndex = i;
				break;
			}
		}



		// Scroll step is the height of the music slider's first child minus the absolute layout
		// spacing. For example, a height of 80 with spacing -10 gives 70.
		_distanceBetweenScrollPositions = _music.transform.GetChild(0).GetComponent<RectTransform>().rect.height - Mathf.Abs(_currentTabGamepad.GetComponent<VerticalLayoutGroup>().spacing);

		// One position per possible top row: with 10 rows and 6 visible that is 10 - 6 + 1 = 5
		// positions, for tops 0 to 4. With 4 rows the result is 1, and the minimum of 1 keeps
		// index 0 valid when a tab has no rows.
		_scrollPositions = new float[Mathf.Max(1, _currentGamepadOptions.Count - _currentlyVisibleOptions + 1)];
		_scrollPositions[0] = _currentTabGamepad.GetComponent<RectTransform>().anchoredPosition.y;

		for (int i = 1; i < _scrollPositions.Length; i++)
		{
			_scrollPositions[i] = _scrollPositions[i - 1] + _distanceBetweenScrollPositions;
		}

		// The window starts at the first rows, and the panel snaps to the first position without
		// animating.
		_visibleUIOptionsIndex_top = 0;
		_visibleUIOptionsIndex_bottom = _currentlyVisibleOptions - 1;

		_currentTabGamepad.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _scrollPositions[0]);
	}

	/// <summary>
	/// Left and right change the selected row's value, and rows marked auto-confirm apply it at
	/// once. Up and down move the selection and scroll the window. After every id, the accept sound
	/// plays and the hint is rebuilt.
	/// </summary>
	public void OnButtonDown(HotkeyId id)
	{
		switch (id)
		{
			case HotkeyId.MoveLeft:
				{
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectorMoveClip);
					_currentGamepadOptions[_selectedIndex].Move_Left();
					if (_currentGamepadOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
					{
						_currentGamepadOptions[_selectedIndex].OnConfirm();
					}
				}
				break;
			case HotkeyId.MoveRight:
				{
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectorMoveClip);
					_currentGamepadOptions[_selectedIndex].Move_Right();
					if (_currentGamepadOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
					{
						_currentGamepadOptions[_selectedIndex].OnConfirm();
					}
				}
					break;
			case HotkeyId.MoveUp:
				{
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectorMoveClip);

					// num counts how many rows the selection moved, so the window scrolls by the
					// same amount when a null row is skipped.
					int num = 1;
					_selectedIndex--;

					bool hasLooped = false;
					// Moving above the first row wraps to the last non-null row.
					if (_selectedIndex < 0)
					{
						hasLooped = true;
						for (int i = _currentGamepadOptions.Count - 1; i > -1; i--)
						{
							if (_currentGamepadOptions[i] != null)
							{
								_selectedIndex = i;
								break;
							}
						}

					}
					// When the selection lands on a null row at index 2 or above, it moves up one
					// more row and counts that in num. Otherwise it wraps to the last non-null
					// row.
					if (_currentGamepadOptions[_selectedIndex] == null)
					{
						if (_selectedIndex - 1 > 0)
						{
							_selectedIndex--;
							num++;
						}
						else
						{
							hasLooped = true;
							for (int i = _currentGamepadOptions.Count - 1; i >= 0; i--)
							{
								if (_currentGamepadOptions[i] != null)
								{
									_selectedIndex = i;
									break;
								}
							}
						}
					}
					
					// After a wrap, the window shows the last rows. With 10 rows and 6 visible,
					// bottom is 9 and top is 4, the last scroll position. SetUpdate(true) makes
					// the 0.3-second tween run even while the game's time scale is paused.
					if (hasLooped)
					{
						_visibleUIOptionsIndex_bottom = _currentGamepadOptions.Count - 1;
						_visibleUIOptionsIndex_top = _visibleUIOptionsIndex_bottom - _currentlyVisibleOptions + 1;

						_currentTabGamepad.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true).SetId("MovingPanel");
					}
					else
					{
						// Scrolls only when the selection reaches or passes the top visible row
						// and the window is not already at row 0. For example, with the window at
						// 3 to 8, selecting row 3 moves it to 2 to 7. The top is clamped at 0 when
						// num is 2.
						bool topLimitHit = _visibleUIOptionsIndex_top <= 0;
						if (_selectedIndex <= _visibleUIOptionsIndex_top && !topLimitHit)
						{

							_visibleUIOptionsIndex_bottom -= num;
							_visibleUIOptionsIndex_top -= num;

							if (_visibleUIOptionsIndex_top < 0)
							{
								_visibleUIOptionsIndex_top = 0;
							}

							_currentTabGamepad.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true).SetId("MovingPanel");
						}

					}
					
				}
				break;
			case HotkeyId.MoveDown:
				{
					SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectorMoveClip);
					int num = 1;
					_selectedIndex++;
					bool hasLooped = false;
					// Moving past the last row wraps to the first non-null row.
					if (_selectedIndex > _currentGamepadOptions.Count - 1)
					{
						hasLooped = true;
						for (int i = 0; i < _currentGamepadOptions.Count; i++)
						{
							if (_currentGamepadOptions[i] != null)
							{
								_selectedIndex = i;
								break;
							}
						}
						
					}
					// A null row below is skipped by one more step, and num counts it so the
					// window scrolls the same distance.
					if (_currentGamepadOptions[_selectedIndex] == null)
					{
						_selectedIndex++;
						num++;
					}

					// After a wrap, the window and panel go back to the first rows.
					if (hasLooped)
					{
						_visibleUIOptionsIndex_top = 0;
						_visibleUIOptionsIndex_bottom = _currentlyVisibleOptions - 1;

						_currentTabGamepad.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true).SetId("MovingPanel");
					}
					else
					{
						// Scrolls as soon as the selection reaches the bottom visible row, unless
						// the window already ends at the last row. For example, with 10 rows and
						// the window at 0 to 5, selecting row 5 moves it to 1 to 6 and animates to
						// position 1. The bottom is clamped to the last row.
						bool bottomLimitHit = _visibleUIOptionsIndex_bottom >= _currentGamepadOptions.Count - 1;
						if (_selectedIndex >= _visibleUIOptionsIndex_bottom && !bottomLimitHit)
						{
							_visibleUIOptionsIndex_top += num;
							_visibleUIOptionsIndex_bottom += num;

							if (_visibleUIOptionsIndex_bottom > _currentGamepadOptions.Count - 1)
							{
								_visibleUIOptionsIndex_bottom = _currentGamepadOptions.Count - 1;
							}

							_currentTabGamepad.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true).SetId("MovingPanel");
						}

					}

					
					
				}
				break;
			// Auto-confirm rows were already applied on left or right, so the main button confirms
			// only the other rows.
			case HotkeyId.MainActionButton:
				if (!_currentGamepadOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
				{
					_currentGamepadOptions[_selectedIndex].OnConfirm();
				}
				
				break;
			case HotkeyId.SecondaryActionButton:
				Hide();
				break;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectAcceptClip);
		SetConsoleButtons();
	}

	/// <summary>
	/// Inserts a space before each uppercase letter after the first one: "MasterVolume" becomes
	/// "Master Volume", and "HDRMode" becomes "H D R Mode". It reads words[0] before the loop, so
	/// the input needs at least one character.
	/// </summary>
	public static string AddSpaceAfterCapitalLetter(string words)
	{
		string res = string.Empty;
		res += words[0].ToString();
		for (int i = 1; i < words.Length; i++)
		{
			if (Char.IsUpper(words[i]))
			{
				res += " ";
			}
			res += words[i].ToString();
		}

		return res;
	}
}
