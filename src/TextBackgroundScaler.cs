/*
 * Each frame, resizes a sprite background's height to fit the lines of a TextMeshPro text. It
 * skips the frame when either reference is missing.
 */
using TMPro;
using UnityEngine;

public class TextBackgroundScaler : MonoBehaviour
{
    public TextMeshPro textMesh;
    public SpriteRenderer background;
    public float padding = 0.5f;

    [Header("Debug")]
    public int LineCount;

    void Update()
    {
        if (textMesh == null || background == null)
        {
            return;
        }

        UpdateBackgroundSize();
    }

    public void UpdateBackgroundSize()
    {
        TMP_TextInfo textInfo = textMesh.textInfo;
        LineCount = textInfo.lineCount;
        float lineHeight = textInfo.lineInfo[0].lineHeight;
        Vector2 newBackgroundSize = background.size;
        // Height is the line count times the line height plus padding, divided by the local y
        // scale. For example, 3 lines of 0.4 with padding 0.5 and scale 2 give 0.85.
        newBackgroundSize.y = (lineHeight * LineCount + padding) * (1f / transform.localScale.y);
        background.size = newBackgroundSize;
    }
}
