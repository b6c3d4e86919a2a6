/*
 * Wraps a TextMeshPro text and sets its font material's stencil compare value to one of two
 * settings; Awake applies the first unless DisableMaskInteraction has already run.
 */
using TMPro;
using UnityEngine;

public class TextTile : MonoBehaviour
{
    public TMP_Text TextRef;

    public bool MaskInteractionHasBeenDisabled { get; private set; }

    private void Awake()
    {
        // This flag is only true here if DisableMaskInteraction ran before Awake, so an early
        // disable is not overwritten.
        if (!MaskInteractionHasBeenDisabled)
        {
            EnableMaskInteraction();
        }
    }

    private void EnableMaskInteraction()
    {
        TextRef.fontMaterial.SetFloat("_StencilComp", 2);
    }

    public void DisableMaskInteraction()
    {
        MaskInteractionHasBeenDisabled = true;

        TextRef.fontMaterial.SetFloat("_StencilComp", 8);
    }

    public void SetText(string text)
    {
        TextRef.text = text;
    }
}
