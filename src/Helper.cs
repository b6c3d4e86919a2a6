/*
 * Static utilities for clamping, percentages, transforms and sprite flipping, animator and
 * texture-alpha checks, UI visibility and pointer queries, plus a coroutine that fades TMP_Text
 * characters in one by one. The caller builds a FadeCharactersController, passes it to
 * FadeCharacters and may read or change it while the coroutine runs. Setting SkipFade finishes the
 * fade early, IsAnimating and LastRevealedCharacterIndex report progress, and OnComplete fires at
 * the end. The other helpers do not depend on one another and share no state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Helper
{
    /// <summary>
    /// State shared between a FadeCharacters coroutine and its caller. Its fields are public so
    /// that both sides can read and write them mid-animation.
    /// </summary>
    [Serializable]
    public class FadeCharactersController
    {
        // Setup.
        public TMP_Text Text;
        /// <summary>
        /// FadeCharacters writes x straight into a byte alpha as the starting value, so x is read
        /// on a 0–255 scale. It multiplies y by 255 for the final alpha, so y is read on a 0–1
        /// scale. For example, (0, 1) starts transparent and ends opaque.
        /// </summary>
        public Vector2 StartFromEndTo;
        /// <summary>
        /// Seconds each character takes to rise from alpha 0 to 255. FadeCharacters divides by it,
        /// and characters older than it get the final alpha.
        /// </summary>
        public float FadeDuration;
        /// <summary>
        /// Gap in seconds between the start times of consecutive characters: character i starts at
        /// i * interval plus any accumulated line delay.
        /// </summary>
        public float IntervalBetweenCharacters;
        /// <summary>
        /// Extra delay added once per new line. The constructor leaves it at 0, and while it is 0
        /// no line delay accumulates and no line-end indexes are recorded.
        /// </summary>
        public float IntervalBetweenLines;
        /// <summary>
        /// Invoked once after the fade loop ends, after IsAnimating has been cleared.
        /// </summary>
        public System.Action OnComplete;
        // Mid-process modifiable settings.
        public int LastRevealedCharacterIndex;
        /// <summary>
        /// While true, each loop pass jumps time far ahead instead of waiting a frame, so the fade
        /// normally finishes within the current frame.
        /// </summary>
        public bool SkipFade;
        /// <summary>
        /// True only while FadeCharacters is running.
        /// </summary>
        public bool IsAnimating = false;

        /// <summary>
        /// Written only by InitializeFirstCharacterWorldPos.
        /// </summary>
        public Vector3 FirstCharacterWorldPos;
        /// <summary>
        /// FadeCharacters appends i - 2 for the first character index i of each new line, and only
        /// when IntervalBetweenLines is positive. Nothing here clears the list, so a reused
        /// controller keeps earlier entries.
        /// </summary>
        public List<int> IndexesOfLastCharacterInEachLine = new List<int>();

        /// <summary>
        /// IntervalBetweenLines, SkipFade, OnComplete and LastRevealedCharacterIndex keep their
        /// defaults; set them on the object after construction.
        /// </summary>
        public FadeCharactersController(TMP_Text text, Vector2 startFromEndTo, float fadeDuration = 0.27f, float intervalBetweenCharacters = 0.03f)
        {
            Text = text;
            FadeDuration = fadeDuration;
            IntervalBetweenCharacters = intervalBetweenCharacters;
            StartFromEndTo = startFromEndTo;
        }

        /// <summary>
        /// Reads character 0, so the text info must already be generated, for example after
        /// ForceMeshUpdate.
        /// </summary>
        public void InitializeFirstCharacterWorldPos()
        {
            FirstCharacterWorldPos = CalculateCharacterWorldPos(0);
        }

        /// <summary>
        /// Averages the character's local bottom-left and top-right corners to get its center, then
        /// converts that point to world space through the text's transform. The index must lie
        /// within characterInfo.
        /// </summary>
        public Vector3 CalculateCharacterWorldPos(int index)
        {
            TMP_CharacterInfo charInfo = Text.textInfo.characterInfo[index];

            Vector3 bottomLeft = charInfo.bottomLeft;
            Vector3 topRight = charInfo.topRight;

            Vector3 localCenter = (bottomLeft + topRight) / 2f;
            return Text.transform.TransformPoint(localCenter);
        }

        public void HideCharacters()
        {
            // Rebuilds the text so that textInfo and its vertex color arrays match the current
            // string before they are edited.
            Text.ForceMeshUpdate();

            var textInfo = Text.textInfo;
            int characterCount = textInfo.characterCount;

            // Set all characters' alpha to 0
            for (int i = 0; i < textInfo.meshInfo.Length; i++)
            {
                var meshInfo = textInfo.meshInfo[i];
                Color32[] colors = meshInfo.colors32;

                // Every vertex of every sub-mesh is cleared, not only the vertices of visible
                // characters.
                for (int j = 0; j < colors.Length; j++)
                {
                    colors[j].a = 0; // Fully transparent
                }
            }

            // Apply changes to the mesh
            Text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
        }
    }

    /// <summary>
    /// The max check runs before the min check, so if min exceeds max the result is min. For
    /// example, Clamp(12, 0, 10) gives 10 and Clamp(-3, 0, 10) gives 0.
    /// </summary>
    public static float Clamp(float value, float min, float max)
    {
        value = (value > max) ? max : value;
        value = (value < min) ? min : value;
        return value;
    }

    /// <summary>
    /// Same check order as the value-returning overload, with the result written back through ref.
    /// </summary>
    public static void Clamp(ref float value, float min, float max)
    {
        value = (value > max) ? max : value;
        value = (value < min) ? min : value;
    }

    /// <summary>
    /// Returns percent of value as a float; for example, Percent(80f, 25) gives 20.
    /// </summary>
    public static float Percent(float value, int percent)
    {
        return (percent * value) / 100f;
    }

    public static float Percent(float value, float percent)
    {
        return (percent * value) / 100f;
    }

    /// <summary>
    /// Computes in float and then truncates toward zero on the cast: Percent(7, 50) is 3.5 in float
    /// and returns 3.
    /// </summary>
    public static int Percent(int value, int percent)
    {
        return (int)(((float)percent * (float)value) / 100f);
    }

    /// <summary>
    /// Keeps x and z and replaces y with the active terrain's sampled height plus the terrain's
    /// world y, because SampleHeight is measured from the terrain's origin. An active terrain must
    /// exist.
    /// </summary>
    public static Vector3 GetTerrainHeight(Vector3 position)
    {
        return new Vector3(position.x, Terrain.activeTerrain.SampleHeight(position) + Terrain.activeTerrain.transform.position.y, position.z);
    }

    /// <summary>
    /// Exchanges two variables through a temporary. It is private to Helper.
    /// </summary>
    static void Swap<T>(ref T a, ref T b)
    {
        T c = a;
        a = b;
        b = c;
    }

    /// <summary>
    /// Measures distance in the XY plane only; z positions are ignored.
    /// </summary>
    public static float Distance(GameObject left, GameObject right)
    {
        return Vector2.Distance(new Vector2(left.transform.position.x, left.transform.position.y), new Vector2(right.transform.position.x, right.transform.position.y));
    }

    /// <summary>
    /// Depth-first walk that adds each T found on an active-self node, in visiting order. An
    /// inactive node is skipped, but its children are still visited, and activeSelf ignores whether
    /// the parents are active.
    /// </summary>
    public static void RecursiveBuild<T>(Transform child, List<T> allExportableObjects) where T : MonoBehaviour
    {
        if (child.gameObject.activeSelf)
        {
            T t = child.GetComponent<T>();
            if (t != null)
            {
                allExportableObjects.Add(t);
            }
        }

        for (int i = 0; i < child.childCount; i++)
        {
            RecursiveBuild(child.GetChild(i), allExportableObjects);
        }
    }

    /// <summary>
    /// Parses case-insensitively; Enum.Parse throws on a string that matches no member.
    /// </summary>
    public static T StringToEnum<T>(string value) where T : Enum
    {
        return (T)Enum.Parse(typeof(T), value, true);
    }

    /// <summary>
    /// Tests != 0 so that negative odd numbers, whose remainder is -1, also count as odd.
    /// </summary>
    public static bool IsOdd(int value)
    {
        return value % 2 != 0;
    }

    /// <summary>
    /// Copies the string with a space before every uppercase character after the first:
    /// "MonsterScreen" becomes "Monster Screen" and "HP" becomes "H P". An empty string throws on
    /// words[0].
    /// </summary>
    public static string AddSpaceAfterCapitalLetter(string words)
    {
        string returnString = string.Empty;
        returnString += words[0].ToString();
        for (int i = 1; i < words.Length; i++)
        {
            if (Char.IsUpper(words[i]))
            {
                // We have a capital letter, add a space before this character.

                returnString += " ";
            }
            returnString += words[i].ToString();
        }

        return returnString;
    }

    /// <summary>
    /// Sets the signs of localScale x and y from the flags while keeping their magnitudes, so
    /// repeated calls do not toggle the flip; horizontal true always makes x negative.
    /// </summary>
    public static void FlipSprite(bool horizontal, bool vertical, GameObject g)
    {
        var sign = g.transform.localScale;

        if (horizontal)
        {
            sign.x = -Math.Abs(sign.x);
        }
        else
        {
            sign.x = Math.Abs(sign.x);
        }

        if (vertical)
        {
            sign.y = -Math.Abs(sign.y);
        }
        else
        {
            sign.y = Math.Abs(sign.y);
        }

        g.transform.localScale = sign;
    }

    /// <summary>
    /// Returns true while layer 0 is in any transition, or while the current state is animName with
    /// normalized time under exitTime (1 means one full play). An inactive object reports false.
    /// The object must carry an Animator.
    /// </summary>
    public static bool IsAnimatorPlaying(GameObject animator, string animName, float exitTime = 1f)
    {
        if (animator.activeInHierarchy)
        {
            AnimatorStateInfo stateInfo = animator.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            AnimatorTransitionInfo transInfo = animator.GetComponent<Animator>().GetAnimatorTransitionInfo(0);

            if (animator.GetComponent<Animator>().IsInTransition(0))
            {
                return true;
            }

            // Check if the state is the given state and its normalized time is below the exit time
            if (stateInfo.IsName(animName) && stateInfo.normalizedTime < exitTime)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Samples a 5×5 pixel block around the UV point, shifted by the material's texture offset, and
    /// reports whether any sampled pixel has alpha above 0.05. Pixels outside the texture are
    /// skipped, and a GetPixel exception is logged and that pixel is ignored.
    /// </summary>
    public static bool IsPixelAreaVisibleEnough(Renderer gameObjectWithRenderer, Vector2 texCoord)
    {
        Texture2D tex = gameObjectWithRenderer.sharedMaterial.mainTexture as Texture2D;
        if (!tex)
            return false;

        //useful if the sprite is flipped
        if (gameObjectWithRenderer.transform.localScale.x < 0f)
        {
            texCoord.y = texCoord.y;
        }

        // UV plus offset is scaled to pixels and truncated: u = 0.5 on a 64-pixel-wide texture
        // gives column 32.
        int pixelX = (int)((texCoord.x + gameObjectWithRenderer.sharedMaterial.mainTextureOffset.x) * tex.width);
        int pixelY = (int)((texCoord.y + gameObjectWithRenderer.sharedMaterial.mainTextureOffset.y) * tex.height);

        // Holds the highest alpha seen. Because it starts at 0, a block with no in-range pixels
        // returns false.
        float mostOpaque = 0f;

        for (int x = -2; x < 3; ++x)
        {
            for (int y = -2; y < 3; ++y)
            {
                if ((pixelX + y >= 0 && pixelX + y < tex.width) &&
                    pixelY + x >= 0 && pixelY + x < tex.height)
                {
                    try
                    {
                        Color c = tex.GetPixel(pixelX + y, pixelY + x);
                        if (c.a >= mostOpaque)
                        {
                            mostOpaque = c.a;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log($"{tex.name}, {tex.format.ToString()}, {e}");
                    }
                }
            }
        }

        return mostOpaque > 0.05f;
    }

    /// <summary>
    /// True if any listed singleton exists and reports itself visible; a missing instance counts as
    /// hidden. Negating a chain of negated terms joined by AND is, by De Morgan, an OR of the
    /// terms.
    /// </summary>
    public static bool IsAnyUIScreenActive()
    {
        return !(!(SingletonMonoBehaviour<UIGlobalMenu>.Instance && SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIGlobalMessageBox>.Instance && SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<OptionsManager>.Instance && SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIControlsScreen>.Instance && SingletonMonoBehaviour<UIControlsScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance && SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UISteamLobby>.Instance && SingletonMonoBehaviour<UISteamLobby>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UISteamChat>.Instance && SingletonMonoBehaviour<UISteamChat>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIHeroScreen>.Instance && SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible()) && 
                !(SingletonMonoBehaviour<UIMonsterScreen>.Instance && SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<Pouch>.Instance && SingletonMonoBehaviour<Pouch>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<VictoryDefeatScreen>.Instance && SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsVisible()) && 
                !(SingletonMonoBehaviour<GameGamepadInput>.Instance && SingletonMonoBehaviour<GameGamepadInput>.Instance.SelectHeroScreen_IsVisible()) &&
                !(SingletonMonoBehaviour<UIChooseCardScreen>.Instance && SingletonMonoBehaviour<UIChooseCardScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIAlchemistScreen>.Instance && SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UITrainerScreen>.Instance && SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance && SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance && SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIElderScreen>.Instance && SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UICreatorMaps>.Instance && SingletonMonoBehaviour<UICreatorMaps>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UIProfiles>.Instance && SingletonMonoBehaviour<UIProfiles>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UICreatorNewMap>.Instance && SingletonMonoBehaviour<UICreatorNewMap>.Instance.IsVisible()) &&
                !(SingletonMonoBehaviour<UICreatorHelpScreen>.Instance && SingletonMonoBehaviour<UICreatorHelpScreen>.Instance.IsVisible()));
    }

    /// <summary>
    /// True only when an EventSystem exists and the pointer is over one of its objects. The flag is
    /// inverted twice, so returnValue false means the pointer is over UI.
    /// </summary>
    public static bool IsMouseOverUI()
    {
        bool returnValue = true;

        if (EventSystem.current == null)
            return false;

        if (EventSystem.current.IsPointerOverGameObject())
        {
            returnValue = false;
        }

        return !returnValue;
    }

    /// <summary>
    /// Converts each world corner to screen pixels and stops at the first corner outside
    /// 0..Screen.width by 0..Screen.height; corners exactly on an edge count as on screen. Pass a
    /// null camera for a Screen Space Overlay canvas.
    /// </summary>
    public static bool IsRectFullyOnScreen(RectTransform rectTransform, Camera canvasCamera = null)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        bool fullyOnScreen = true;

        foreach (Vector3 corner in corners)
        {
            Vector3 viewportPoint = RectTransformUtility.WorldToScreenPoint(canvasCamera, corner);
            if (viewportPoint.x < 0 || viewportPoint.y < 0 || viewportPoint.x > Screen.width || viewportPoint.y > Screen.height)
            {
                fullyOnScreen = false;
                break;
            }
        }

        return fullyOnScreen;
    }

    /// <summary>
    /// Computes a start time for each character and sets every vertex to the starting alpha. Then,
    /// each frame, it raises each visible character whose start has passed from 0 to 255 over
    /// FadeDuration and pins finished characters at the final alpha. It ends once no visible
    /// character is waiting or fading.
    /// </summary>
    public static IEnumerator FadeCharacters(FadeCharactersController controller)
    {
        controller.IsAnimating = true;
        // Set controller.Text.enableVertexGradient = false before using this method;
        controller.Text.ForceMeshUpdate();
        var textInfo = controller.Text.textInfo;
        int characterCount = textInfo.characterCount;

        int currentLine = 0;
        float lineOffset = 0;
        float[] startTimes = new float[characterCount];

        for (int i = 0; i < characterCount; i++)
        {
            TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

            if (controller.IntervalBetweenLines > 0)
            {
                // lineOffset only grows, so line delays stack and the third line waits two
                // intervals. Because the test is >, a jump of several line numbers still adds only
                // one delay.
                if (charInfo.lineNumber > currentLine)
                {
                    currentLine = charInfo.lineNumber;
                    lineOffset += controller.IntervalBetweenLines; // Add a delay for each new line
                    controller.IndexesOfLastCharacterInEachLine.Add(i - 2);
                }
            }

            startTimes[i] = i * controller.IntervalBetweenCharacters + lineOffset;
        }

        // Initialize all characters to the starting alpha
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            var meshInfo = textInfo.meshInfo[i];
            Color32[] colors = meshInfo.colors32;

            for (int j = 0; j < colors.Length; j++)
            {
                // This covers every vertex, so invisible characters and unused vertices also take
                // the starting alpha.
                colors[j].a = (byte)controller.StartFromEndTo.x;
            }
        }

        // Pushes only the alpha edits to the mesh, without rebuilding geometry.
        controller.Text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        float timePassed = 0f;
        bool allDone = false;
        currentLine = 0;

        while (!allDone)
        {
            // Each pass assumes the fade is finished until it finds a visible character still
            // waiting or fading. Invisible characters such as spaces never keep the loop running.
            allDone = true;

            for (int i = 0; i < characterCount; i++)
            {
                TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

                if (charInfo.isVisible)
                {
                    int meshIndex = charInfo.materialReferenceIndex;
                    int vertexIndex = charInfo.vertexIndex;

                    Color32[] colors = textInfo.meshInfo[meshIndex].colors32;

                    // Calculate elapsed time for the character
                    float characterTime = timePassed - startTimes[i];
                    // A negative value means the character's start time is still ahead.
                    if (characterTime < 0)
                    {
                        // Character hasn't started fading yet
                        allDone = false;
                    }
                    else if (characterTime < controller.FadeDuration)
                    {
                        // Fading logic
                        allDone = false; // Still fading
                        // Characters are checked in ascending order, so the last write in a pass
                        // is the highest fading index.
                        controller.LastRevealedCharacterIndex = i;

                        // Linear alpha transition
                        byte alpha = (byte)(Mathf.Clamp01(characterTime / controller.FadeDuration) * 255f);

                        // Each visible character owns four consecutive vertices starting at
                        // vertexIndex. Mid-fade alpha rises from 0 to 255 whatever StartFromEndTo
                        // holds: halfway through a 0.27 s fade it is 127.
                        for (int j = 0; j < 4; j++)
                        {
                            colors[vertexIndex + j].a = alpha;
                        }
                    }
                    else
                    {
                        // Set the final alpha after fading
                        for (int j = 0; j < 4; j++)
                        {
                            // Finished characters take StartFromEndTo.y scaled by 255, so 1 gives
                            // 255. This alpha is rewritten on every pass.
                            colors[vertexIndex + j].a = (byte)(255f * controller.StartFromEndTo.y);
                        }
                    }
                }
            }

            // Pushes the alphas once per loop pass rather than once per character.
            controller.Text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            if (controller.SkipFade)
            {
                // Advancing time without yielding lets the next pass, in the same frame, give
                // every character whose start time falls within the jump its final alpha, which
                // ends the loop.
                timePassed += 100000f;
            }
            else
            {
                // The wait comes before deltaTime is added, so the first pass runs at time 0,
                // where character 0 sits at alpha 0 and later characters keep the starting alpha.
                yield return null;
                timePassed += Time.deltaTime;
            }
        }

        // Cleared before OnComplete runs, so the callback sees the fade as finished.
        controller.IsAnimating = false;

        controller.OnComplete?.Invoke();
    }

}
