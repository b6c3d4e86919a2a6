/*
 * Renders level preview images off-screen. Awake attaches a fixed 1920 by 1080 render texture to
 * the camera, and each request waits for the end of a frame, renders the camera once, copies the
 * pixels into a texture and writes a JPEG next to the world file.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class ScreenshotCamera : SingletonMonoBehaviour<ScreenshotCamera>
{
	const int ScreenshotWidth = 1920;
	const int ScreenshotHeight = 1080;

	public Camera CameraRef;

	protected override void Awake()
	{
		base.Awake();

		// Thirty-two depth buffer bits.
		RenderTexture rt = new RenderTexture(ScreenshotWidth, ScreenshotHeight, 32);
		rt.name = "ScreenshotTexture";
		rt.enableRandomWrite = true;
		rt.Create();
		CameraRef.targetTexture = rt;
	}

	// silently taking screenshots intended for level previews
	public void TakeScreenshotWithNoSound(string sceneName)
	{
		StartCoroutine(Grab(sceneName));
	}

	IEnumerator Grab(string sceneName)
	{
		//must take the screenshot at the end of the frame
		yield return null;
		yield return new WaitForEndOfFrame();

		// The camera stays inactive apart from this single manual render, so it does not draw
		// every frame.
		CameraRef.gameObject.SetActive(true);
		CameraRef.Render();
		CameraRef.gameObject.SetActive(false);

		// Same path as the world file with its extension swapped for .jpg.
		string imagePath = Path.ChangeExtension(PlayerProfile.GetWorldFile(sceneName), ".jpg");

		// ReadPixels copies from the active render texture, so it is set here and reset
		// afterwards.
		RenderTexture.active = CameraRef.targetTexture;
		Texture2D image = new Texture2D(CameraRef.targetTexture.width, CameraRef.targetTexture.height, TextureFormat.ARGB32, false);
		image.filterMode = FilterMode.Point;
		image.ReadPixels(new Rect(0, 0, CameraRef.targetTexture.width, CameraRef.targetTexture.height), 0, 0);
		image.Apply();
		RenderTexture.active = null;

		var bytes = image.EncodeToJPG();

		File.WriteAllBytes(imagePath, bytes);
	}
}
