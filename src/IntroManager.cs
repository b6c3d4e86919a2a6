/*
 * Plays a book-style story sequence. It loads the pages for the current DisplayMode from a
 * Resources prefab and reveals each page's localized text character by character. An animated hand
 * follows the last revealed character, and the text is rendered into the book's Spine page
 * texture. Update drives a three-state hand cycle (Idle, MovingToFirstCharacter, Writing) and
 * sends skip input to HandlePlayerInput, which hurries the text, turns the page or, after the last
 * page, calls ExitIntro. HasWriteForCurrentPage, IsAnimatingPageChange and FadeController carry
 * state between these steps, and OnAnimationComplete resets them when a page turn ends.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using UnityEngine;
using Spine.Unity;

public class IntroManager : SingletonMonoBehaviour<IntroManager> {

	/// <summary>
	/// One page of the sequence: TextKey is localized when writing starts, FinalImage is copied
	/// onto the book, and ClipsToPlayAtStart play when the page appears.
	/// </summary>
	[System.Serializable]
	public class Page {

		#region Properties

		public Sprite FinalImage {
			get { return Image; }
		}

		#endregion
		#region Attributes
		
		public string TextKey;
		public Sprite Image;
		public Sprite ImageLowRes;
		public AudioClip[] ClipsToPlayAtStart;

		#endregion
	}

	public enum DisplayType {
		Intro,
		Outro,
		Prince,
		Lady,
		Laboratory,
		IntoTheFray
	}

	public enum HandState {
		Idle,
		MovingToFirstCharacter,
		Writing
	}

	public SkeletonAnimation Book;
	public SkeletonAnimation Hand;

	public Transform HandPivot;
	public Transform HandIdlePosition;

	public SpriteRenderer BlinkCursor;

	/// <summary>
	/// Both speeds multiply Time.deltaTime in a Lerp toward the target, so larger values close a
	/// bigger share of the remaining distance each frame rather than setting a fixed velocity.
	/// </summary>
	public float HandMovementSpeedDuringMoveToFirst;
	public float HandMovementSpeedDuringWriting;
	public float HandAnimationMaxTimeScale;
	public float HandAnimationTimeScaleAcceleration;

	/// <summary>
	/// Scales Time.time inside Mathf.PingPong; with an alpha range of length L, one full blink
	/// takes 2L / frequency seconds.
	/// </summary>
	public float BlinkingCursorFrequency;
	public float BlinkingCursorAcceleration;

	/// <summary>
	/// The cursor alpha oscillates between x and y.
	/// </summary>
	public Vector2 BlinkingCursorAlphaRange;

	public float DelayAtTheEndOfLine = 0.2f;

	/// <summary>
	/// Seconds the hand must rest after a page is written before the cursor starts blinking.
	/// </summary>
	public float IdleTimeAtRestingPositionAfterWriting = 7.0f;

	/// <summary>
	/// Seconds of rest before writing starts by itself on a page that has not been written.
	/// </summary>
	public float IdleTimeAtRestingPositionBeforeWriting = 2.0f;

	public TMPro.TMP_Text Text;
	public Camera TextCamera;

	public SkeletonRenderer SkeletonRendererRef;

	public AudioClip IntroMusic;
	public AudioClip[] TurnPageSfx;
	public AudioSource QuilWritingSource;

	[Header("Debug")]
	public Page[] PagesLoaded;

	/// <summary>
	/// Accumulates only while the last revealed character ends a line, and is zeroed otherwise.
	/// </summary>
	public float Timer_DelayAtTheEndOfLine;
	/// <summary>
	/// Counts only while the hand is within 0.1 units of its rest position; entering Idle zeroes
	/// it.
	/// </summary>
	public float Timer_Idle;
	public int CurrentPageIndex = 0;
	public Helper.FadeCharactersController FadeController;
	private GameObject PrefabResourceLoaded;
	private GamepadInput PrimaryGamepad {
		get {
			return SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad;
		}
	}

	public HandState CurrentHandState = HandState.Idle;
	/// <summary>
	/// Set as soon as writing starts, not when it ends, and cleared when a page turn completes; it
	/// gates automatic writing, page turning on input and the cursor blink.
	/// </summary>
	public bool HasWriteForCurrentPage = false;
	public bool IsAnimatingPageChange = false;

	public Coroutine TextAnim;

	/// <summary>
	/// Static, so it keeps its value across scene loads; it picks the pages resource and the
	/// ExitIntro destination.
	/// </summary>
	public static DisplayType DisplayMode = DisplayType.Intro;
	public bool IsFinished;

	#region Main Flow

	void Start() {
		// For example, Outro loads "IntroPages/Pages_Outro".
		string assetName = "IntroPages/Pages_" + DisplayMode.ToString();
		PrefabResourceLoaded = Resources.Load<GameObject>(assetName);
		PagesLoaded = PrefabResourceLoaded.GetComponent<PagesData>().Pages;
		
		CurrentPageIndex = 0;

		// Freezes the hand animation until Writing raises its time scale.
		Hand.timeScale = 0;

		Book.AnimationState.ClearTrack(0);
		Book.Skeleton.SetToSetupPose();

		Book.GetComponent<SpineAtlasTextureEditor>().ResetAtlas();
		// The front gets the first page and the back the next one; with a single page, (0 + 1) % 1
		// = 0, so both sides show page 0.
		Book.GetComponent<SpineAtlasTextureEditor>().CopyImageToFront(PagesLoaded[CurrentPageIndex].FinalImage.texture);
		var next = (CurrentPageIndex + 1) % PagesLoaded.Length;
		Book.GetComponent<SpineAtlasTextureEditor>().CopyImageToBack(PagesLoaded[next].FinalImage.texture);
		SingletonMonoBehaviour<AudioSoundtrack>.Instance.Play(IntroMusic);

		StartCoroutine(PlaySfx(1f, PagesLoaded[0].ClipsToPlayAtStart));

		// The gamepad handler is subscribed only in gamepad builds; OnDestroy removes it.
		if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
		{
			PrimaryGamepad.OnButtonDownEvent.Add(OnPrimaryGamepadButtonDown);
		}

		Text.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
	}

	void Update() {
		// The quill sound moves toward full sound volume only while Writing; at 7 units per
		// second, a volume of 1 reaches 0 in about 0.14 s.
		float targetVolume = 0f;
		if (!IsFinished)
		{
			if (CurrentHandState == HandState.Writing)
			{
				targetVolume = GameSettings.Instance.Options.Audio.SoundVolume;
			}
		}

		QuilWritingSource.volume = Mathf.MoveTowards(QuilWritingSource.volume, targetVolume, Time.deltaTime * 7);

		// Once finished, only the quill fade-out above keeps running.
		if (IsFinished) return;

		// While any UI screen is open, Escape closes one overlay in the order menu, message box,
		// options, and skip input is ignored.
		if (Helper.IsAnyUIScreenActive())
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible())
				{
					SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
				}
				else if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible())
				{
					SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Hide();
				}
				else if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
				{
					SingletonMonoBehaviour<OptionsManager>.Instance.Hide();
				}
			}
		}
		else
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show();
			}

			bool userSkipsFade = false;
			if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
			{
                userSkipsFade = PrimaryGamepad.WasPressedThisFrame_A_or_CROSS;
			}
			else
			{
                userSkipsFade = Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space);
			}

			if (userSkipsFade)
			{
				HandlePlayerInput();
				// Returning skips hand movement for the frame in which input was handled.
				return;
			}
		}
		// During a skipped fade the hand is not moved; HandlePlayerInput sets
		// ResetHandToIdleStateAndRenderText as OnComplete to place it.
		bool skipFade = FadeController.Text != null && FadeController.SkipFade;
		if (IsAnimatingPageChange || skipFade) return;

		#region Hand Move Calculation

		Vector2 targetPos = Vector2.zero;
		float targetAnimSpeed = 0;
		float targetSpeed = 0;
		
		switch (CurrentHandState) {
			case HandState.Idle:
				targetPos = HandIdlePosition.position;
				targetSpeed = HandMovementSpeedDuringMoveToFirst;
				targetAnimSpeed = 0;
				// The idle wait starts only once the hand has arrived near its rest position.
				if (Vector2.Distance(HandPivot.position, targetPos) < 0.1f) Timer_Idle += Time.deltaTime;
				
				if (!HasWriteForCurrentPage && Timer_Idle > IdleTimeAtRestingPositionBeforeWriting)
					ChangeHandState(HandState.MovingToFirstCharacter);
				break;
			case HandState.MovingToFirstCharacter:
				targetSpeed = HandMovementSpeedDuringMoveToFirst;
				targetPos = FadeController.FirstCharacterWorldPos;
				// The Lerp only approaches the target asymptotically, so arrival is tested with a
				// 0.1 unit threshold.
				if (Vector2.Distance(HandPivot.position, targetPos) < 0.1f) {
					ChangeHandState(HandState.Writing);
				}
				break;
			case HandState.Writing:
				targetSpeed = HandMovementSpeedDuringWriting;
				targetPos = FadeController.CalculateCharacterWorldPos(FadeController.LastRevealedCharacterIndex);
				targetAnimSpeed = HandAnimationMaxTimeScale;

				// At a line end other than the final character, the hand waits DelayAtTheEndOfLine
				// seconds, then moves at half speed, with a slowed animation, toward the character
				// two indices further on.
				if (FadeController.LastRevealedCharacterIndex != FadeController.Text.text.Length - 1 && FadeController.IndexesOfLastCharacterInEachLine.Contains(FadeController.LastRevealedCharacterIndex)) {
					Timer_DelayAtTheEndOfLine += Time.deltaTime;
					
					if (Timer_DelayAtTheEndOfLine > DelayAtTheEndOfLine) {
						targetPos = FadeController.CalculateCharacterWorldPos(FadeController.LastRevealedCharacterIndex + 2);
						targetSpeed = HandMovementSpeedDuringWriting * 0.5f;
						targetAnimSpeed = 0.5f;
					}
				} else {
					Timer_DelayAtTheEndOfLine = 0;
				}

				if (!FadeController.IsAnimating) {
					ChangeHandState(HandState.Idle);
				}

				// Each writing frame composites the text camera output onto the page texture so
				// revealed characters show on the book.
				Book.GetComponent<SpineAtlasTextureEditor>().CopyTextToSpineAtlas();
				break;
		}

		// For example, a speed of 5 at 60 fps moves the hand about 8% of the remaining distance
		// per frame.
		HandPivot.position = Vector2.Lerp(HandPivot.position, targetPos, Time.deltaTime * targetSpeed);
		Hand.timeScale = Mathf.Lerp(Hand.timeScale, targetAnimSpeed, Time.deltaTime * HandAnimationTimeScaleAcceleration);
		#endregion
	}

    private void LateUpdate()
    {
        // When any condition fails, the target alpha is 0 and the cursor fades out.
        bool blinkLoop = CurrentHandState == HandState.Idle && !IsAnimatingPageChange && HasWriteForCurrentPage && Timer_Idle > IdleTimeAtRestingPositionAfterWriting;

		float targetSpinePageAlpha = 0;
		if (blinkLoop)
		{
			float clampedAlphaDelta = BlinkingCursorAlphaRange.y - BlinkingCursorAlphaRange.x;
			// For example, a range of (0.2, 0.8) at frequency 1.2 gives PingPong values from 0 to
			// 0.6, an alpha from 0.2 to 0.8 and a period of 1 s.
			float pingPongValue = Mathf.PingPong(Time.time * BlinkingCursorFrequency, clampedAlphaDelta);
			targetSpinePageAlpha = pingPongValue + BlinkingCursorAlphaRange.x;
		}

		var targetColor = BlinkCursor.color;
		targetColor.a = targetSpinePageAlpha;
		BlinkCursor.color = Color.Lerp(BlinkCursor.color, targetColor, Time.deltaTime * BlinkingCursorAcceleration);
	}

	protected override void OnDestroy()
	{
        // Both the manager and its gamepad may already be gone at teardown, so the handler is
        // removed only when both exist.
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && PrimaryGamepad != null)
        {
            PrimaryGamepad.OnButtonDownEvent.Remove(OnPrimaryGamepadButtonDown);
        }

		base.OnDestroy();
    }

    public void OnPrimaryGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsAnimating)
        {
            return; // Don't accept player input during animations.
        }

        // Open overlays take the input first, in the order options, message box, menu; only with
        // none open does START show the menu.
        if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
        {
            HeroCampGamepadInput.HandleInput_Options(buttonId);
            return;
        }
        else if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.HandleInputForGamepad(buttonId);
            return;
        }
        else if (SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<UIGlobalMenu>.Instance.HandleInputForGamepad(buttonId);
            return;
        }

        if (buttonId == GamepadButtonId.START)
        {
            SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show();
        }
    }

    void HandlePlayerInput() {
		switch (CurrentHandState) {
			case HandState.Idle:
				if (HasWriteForCurrentPage) {
					if (IsAnimatingPageChange) {
						// Jumps a running page turn to its end. OnAnimationComplete is called
						// directly, and it also unsubscribes itself from Complete so it cannot run
						// twice for this turn.
						var trackEntry = Book.AnimationState.SetAnimation(0, "turn_page", false);
                        trackEntry.TrackTime = trackEntry.AnimationEnd;
                        OnAnimationComplete(trackEntry);
                        Book.AnimationState.Apply(Book.Skeleton);
                        Book.AnimationState.Update(0f);
                        return;
                    }
					ChangePage();
				} else {
					// An unwritten page starts writing at once instead of waiting out the idle
					// delay.
					ChangeHandState(HandState.MovingToFirstCharacter);
				}
				return;
			case HandState.MovingToFirstCharacter:
				// No fade coroutine exists yet in this state, so one is started in skip mode; the
				// completion callback returns the hand to Idle.
				FadeController.SkipFade = true;
				FadeController.OnComplete = ResetHandToIdleStateAndRenderText;
				TextAnim = StartCoroutine(Helper.FadeCharacters(FadeController));
				return;
			case HandState.Writing:
				// The fade coroutine is already running here, so marking it to skip is enough.
				FadeController.SkipFade = true;
				FadeController.OnComplete = ResetHandToIdleStateAndRenderText;
				return;
			default: return;
		}
	}

	void ResetHandToIdleStateAndRenderText() {
		ChangeHandState(HandState.Idle);
		HandPivot.position = HandIdlePosition.position;
		Hand.timeScale = 0;

		// Renders the fully revealed text right away so that the copy below puts the whole text on
		// the page.
		TextCamera.Render();
		Book.GetComponent<SpineAtlasTextureEditor>().CopyTextToSpineAtlas();
		HasWriteForCurrentPage = true;
	}

	void ChangePage() {
		int nextPageIndex = CurrentPageIndex + 1;
		// For example, with 3 pages on index 2, nextPageIndex is 3, which ends the sequence.
		IsFinished = nextPageIndex >= PagesLoaded.Length;

		if (IsFinished)
		{
			ExitIntro();
		}
		else
		{
			IsAnimatingPageChange = true;
			
			Book.AnimationState.Complete += OnAnimationComplete;
			Book.AnimationState.SetAnimation(0, "turn_page", false);
			// The next page's clips are timed to 90% of the page-turn animation.
			StartCoroutine(PlaySfx(Book.AnimationState.GetCurrent(0).Animation.Duration * 0.9f, PagesLoaded[nextPageIndex].ClipsToPlayAtStart));

			// The index advances now, so ImageSwap in OnAnimationComplete already shows the new
			// page.
			CurrentPageIndex = nextPageIndex;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(TurnPageSfx);
    }

	public void ExitIntro()
	{
		PlayerProfile.PreviousScene = PlayerProfile.SceneId.Intro;

		switch (DisplayMode) {
			case DisplayType.Intro: {
				SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AddNewQuestProgress(SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.TutorialMap);
				PlayerProfile.ActiveLevelBytes = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.TutorialMap.AssetRef.bytes;
				SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.TutorialMap.UniqueId;

				// Select heroes automatically.
				for (int i = 0; i < 3; i++) {
					HeroCamp.StartingHeroData newStartingData = new HeroCamp.StartingHeroData();

					HeroCamp.SelectedStartingHeroes[i] = newStartingData;
					
					HeroCamp.SelectedStartingHeroes[i].HeroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.UnlockedHeroes[i];
					HeroCamp.SelectedStartingHeroes[i].PlayerId = Steamworks.SteamUser.GetSteamID();
				}

				// Adds tutorial progress again if no progress record is found for the stored quest
				// id.
				if (SingletonMonoBehaviour<PlayerProfile>.Instance.FindQuestProgressData(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId) == null) {
					SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AddNewQuestProgress(SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase.TutorialMap);
				}

				SingletonMonoBehaviour<SceneLoader>.Instance.LoadGameFromIntro();
				break;
			}
			case DisplayType.Outro:
			case DisplayType.Prince:
			case DisplayType.Lady:
			case DisplayType.Laboratory:
			case DisplayType.IntoTheFray: {
				SingletonMonoBehaviour<SceneLoader>.Instance.LoadHeroCampFromIntro();
				break;
			}
		}

		
	}

	#endregion

	#region Audio
	/// <summary>
	/// Waits, then starts every clip in the same frame.
	/// </summary>
	IEnumerator PlaySfx(float delay, AudioClip[] allClips) {
		yield return new WaitForSeconds(delay);
		for (var i = 0; i < allClips.Length; i++) SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(allClips[i], 1);
	}
	#endregion

	#region Logic

	void OnAnimationComplete(Spine.TrackEntry trackEntry) {
		if (trackEntry.Animation.Name == "turn_page") {
			// Unsubscribing keeps the next ChangePage subscription from stacking a second handler.
			Book.AnimationState.Complete -= OnAnimationComplete;
            IsAnimatingPageChange = false;
			HasWriteForCurrentPage = false;
            
            Book.AnimationState.ClearTrack(0);
    		Book.Skeleton.SetToSetupPose();
			ImageSwap();
		}
	}

	[NaughtyAttributes.Button]
	void ImageSwap() {
		Book.GetComponent<SpineAtlasTextureEditor>().ResetAtlas();
		Book.GetComponent<SpineAtlasTextureEditor>().CopyImageToFront(PagesLoaded[CurrentPageIndex].FinalImage.texture);
		// For example, with 4 pages on index 3 the back shows page 0.
		var next = (CurrentPageIndex + 1) % PagesLoaded.Length;
		Book.GetComponent<SpineAtlasTextureEditor>().CopyImageToBack(PagesLoaded[next].FinalImage.texture);
	}
	
	void ChangeHandState(HandState newState) {
		switch (newState) {
			case HandState.Idle: {
				// Clearing Text also turns off the skip-fade check in Update.
				FadeController.Text = null;
				Timer_Idle = 0.0F;
				break;
			}
			case HandState.MovingToFirstCharacter: {
				// Set here so Idle does not start writing again and the next input turns the page.
				HasWriteForCurrentPage = true;

				Text.text = LocalizationManager.Localize(PagesLoaded[CurrentPageIndex].TextKey);
				Text.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

				// Each page gets a new controller built from the freshly localized text.
				FadeController = new Helper.FadeCharactersController(Text.GetComponent<TMPro.TMP_Text>(), Vector2.up, 0.27f, 0.03f);
				FadeController.HideCharacters();
				FadeController.InitializeFirstCharacterWorldPos();
				FadeController.IntervalBetweenLines = 0.5f;

				break;
			}
			case HandState.Writing: {
				HasWriteForCurrentPage = true;
				// Stops an unfinished earlier fade before starting a new one, so two coroutines
				// never drive the same controller.
				if (TextAnim != null && FadeController.IsAnimating) {
					StopCoroutine(TextAnim);
				}
				TextAnim = StartCoroutine(Helper.FadeCharacters(FadeController));
				break;
			}
			default: break;
		}
		// The new state is assigned only after its setup has run.
		CurrentHandState = newState;
	}

	#endregion
}
