/*
 * Drives one world entry tile. It shows an assigned screenshot or a downloaded preview, and on
 * click acts according to LevelType. Clicking opens the world in the level editor by name or
 * passes the tile to the Steam browser, and the other types do nothing here.
 * BeginPreviewFileDownload discards any earlier preview and starts a request for the new one. The
 * coroutine keeps the result only if MapDetails still names the same published file when the
 * request finishes.
 */
using Steamworks;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIPlayLevel : MonoBehaviour
{
	public RawImage ImageRef;

	public GameObject DeleteButton;

	public TMPro.TMP_Text TitleText;

	[Header("Debug")]
	public Texture2D Screenshot;

	public string WorldName;

	public TextAsset WorldData;

	[NonSerialized]
	public SteamUGCDetails_t MapDetails;

	[NonSerialized]
	public SteamworksManager.UGCMetaData MetaData;

	[NonSerialized]
	public string WorldPath;

	private Texture2D DownloadedTexture;

	[NonSerialized]
	public DateTime LastUpdateTime;

	[NonSerialized]
	public PlayLevelId LevelType;

	private void Start()
	{
		if (Screenshot != null)
		{
			ImageRef.texture = Screenshot;
		}
	}

	public void OnPointerUp()
	{
		if (SingletonMonoBehaviour<AudioManager>.Instance)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioManager>.Instance.UISelectAcceptClip);
		}
		switch (LevelType)
		{
		case PlayLevelId.CreateNew:
		case PlayLevelId.OpenMyWorldInPlayMode:
		case PlayLevelId.Campaign:
		case PlayLevelId.SaveWorld:
			break;
		case PlayLevelId.OpenMyWorldInLevelEditor:
			// The world name is placed on PlayerProfile before the creator scene is loaded.
			PlayerProfile.ActiveLevelCreatorName = WorldName;
			SingletonMonoBehaviour<SceneLoader>.Instance.LoadCreatorFromMenu();
			break;
		case PlayLevelId.SteamWorld:
			SingletonMonoBehaviour<UISteamworksBrowser>.Instance.ViewWorld(this);
			break;
		}
	}

	public void Delete()
	{
		Debug.Log("delete pop-up should appear");
	}

	public void BeginPreviewFileDownload(string url)
	{
		// Runtime-created textures are not freed automatically, so the previous preview is
		// destroyed before the next one is requested.
		if (DownloadedTexture != null)
		{
			UnityEngine.Object.Destroy(DownloadedTexture);
			DownloadedTexture = null;
		}
		ImageRef.texture = null;
		if (!string.IsNullOrEmpty(url))
		{
			// The file id is captured now so the coroutine can detect whether MapDetails changed
			// while it waited.
			StartCoroutine(GetTextureRequest(url, MapDetails.m_nPublishedFileId));
		}
	}

	/// <summary>
	/// A failed request is only logged and leaves the image blank. A preview that arrives after
	/// MapDetails moved to another file is destroyed rather than shown.
	/// </summary>
	private IEnumerator GetTextureRequest(string url, PublishedFileId_t mapId)
	{
		using UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError)
		{
			Debug.Log(www.error);
		}
		else if (www.isDone)
		{
			Texture2D texture = DownloadHandlerTexture.GetContent(www);
			if (mapId == MapDetails.m_nPublishedFileId)
			{
				ImageRef.texture = texture;
				DownloadedTexture = texture;
			}
			else
			{
				UnityEngine.Object.Destroy(texture);
			}
		}
	}
}
