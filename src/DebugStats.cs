/*
 * Shows a smoothed frame rate and frame time on a TextMeshPro label, followed by optional extra
 * text and the screen resolution. The text is rebuilt every frame.
 */
using UnityEngine;

public class DebugStats : SingletonMonoBehaviour<DebugStats>
{
	float deltaTime = 0;
	public TMPro.TextMeshProUGUI StatsText;

	public string ExtraDebugText;

	void Update()
	{
		// An exponential moving average with weight 0.1. For example, a previous value of 0.020 s
		// and a new frame of 0.030 s gives 0.021 s. The first frames start from 0.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		// The arguments are swapped by index, so this prints something like "60 fps 16.7 ms".
		StatsText.text = string.Format("{1:0.} fps {0:0.0} ms", msec, fps);

		if (!string.IsNullOrEmpty(ExtraDebugText))
		{
			StatsText.text += "\n";
			StatsText.text += ExtraDebugText;
		}

        StatsText.text += string.Format("\nResolution: {0}x{1}", Screen.width, Screen.height);
	}
}
