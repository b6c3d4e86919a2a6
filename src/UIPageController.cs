/*
 * Pages through the children of a card root, showing MaxCardsPerPage of them at a time and
 * enabling the previous and next buttons only where a move is possible. PrepareAndShow must run
 * first to set the root and card count, and it resets to page 0. NextPage and PreviousPage clamp
 * the index, then re-activate the slots. Update pulses the colour of the collected images between
 * white and Faded.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class UIPageController : MonoBehaviour
{
	[Header("Debug")]
	public int CurrentPageIndex;

	public int CurrentDisplayedCardCount;

	public Transform ActiveCardRoot;

	public int MaxCardsPerPage = 6;

	public GameObject Button_Next;

	public GameObject Button_Previous;

	public Image[] Images;

	public AnimationCurve ProgressCurve;

	public Color Faded;

	public float AnimSpeed;

	private void Start()
	{
		// In the gamepad build, the controller moves to the centre, places the next button at x
		// -234 and the previous button at +234, collects every child image, and shrinks each one
		// to 0.9 scale.
		if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
		{
			GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			Button_Next.GetComponent<RectTransform>().anchoredPosition = new Vector3(-234f, 0f, 0f);
			Button_Previous.GetComponent<RectTransform>().anchoredPosition = new Vector3(234f, 0f, 0f);
			Images = GetComponentsInChildren<Image>(includeInactive: true);
			Image[] images = Images;
			foreach (Image image in images)
			{
				image.transform.localScale *= 0.9f;
			}
		}
	}

	private void Update()
	{
		// Pulses only when Images holds entries, either from the inspector or from the gamepad
		// Start.
		if (Images != null && Images.Length != 0)
		{
			// PingPong runs 0→1→0 with a period of 2/AnimSpeed seconds. The curve reshapes that
			// value before it blends white toward Faded.
			float t = Mathf.PingPong(Time.time * AnimSpeed, 1f);
			float time = ProgressCurve.Evaluate(t);
			Color color = Color.Lerp(Color.white, Faded, time);
			Image[] images = Images;
			for (int i = 0; i < images.Length; i++)
			{
				images[i].color = color;
			}
		}
	}

	/// <summary>
	/// Rounds up, so 7 cards at 6 per page give 2 pages and 0 cards give 0 pages.
	/// </summary>
	public int MaxNumberOfPages => Mathf.CeilToInt((float)CurrentDisplayedCardCount / (float)MaxCardsPerPage);

	public void ToggleButtons(bool value)
	{
		Button_Next.SetActive(value);
		Button_Previous.SetActive(value);
	}

	public void PrepareAndShow(Transform root, int displayedCardCount)
	{
		ActiveCardRoot = root;
		CurrentDisplayedCardCount = displayedCardCount;
		CurrentPageIndex = 0;
		ActivateCardsBasedOnPageIndex();
	}

	private void ActivateCardsBasedOnPageIndex()
	{
		for (int i = 0; i < ActiveCardRoot.childCount; i++)
		{
			ActiveCardRoot.GetChild(i).gameObject.SetActive(value: false);
		}
		// With 7 cards on page 1, firstIndex is 6 and lastIndex is min(11, 6) = 6, so only child 6
		// is shown.
		int firstIndex = CurrentPageIndex * MaxCardsPerPage;
		int lastIndex = Mathf.Min(firstIndex + MaxCardsPerPage - 1, CurrentDisplayedCardCount - 1);
		for (int j = firstIndex; j <= lastIndex; j++)
		{
			ActiveCardRoot.GetChild(j).gameObject.SetActive(value: true);
		}
		Button_Previous.gameObject.SetActive(CurrentPageIndex != 0);
		// Next is hidden on the last page and whenever there is only one page.
		Button_Next.gameObject.SetActive(MaxNumberOfPages > 1 && CurrentPageIndex != MaxNumberOfPages - 1);
	}

	public void NextPage()
	{
		CurrentPageIndex++;
		// Stays on the last page instead of running past it.
		if (CurrentPageIndex >= MaxNumberOfPages)
		{
			CurrentPageIndex = MaxNumberOfPages - 1;
		}
		ActivateCardsBasedOnPageIndex();
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
	}

	public void PreviousPage()
	{
		CurrentPageIndex--;
		if (CurrentPageIndex < 0)
		{
			CurrentPageIndex = 0;
		}
		ActivateCardsBasedOnPageIndex();
		SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
	}
}
