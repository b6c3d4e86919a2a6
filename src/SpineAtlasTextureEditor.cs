/*
 * Composites text rendered by a camera onto a book page texture. Start makes two render textures
 * sized to the page, one as the camera target and one for the blend result. CopyTextToSpineAtlas
 * writes the blend back into SourceTextureRef, so text stays until ResetAtlas restores both pages
 * from their untouched copies.
 */
using UnityEngine;
using Spine.Unity;

public class SpineAtlasTextureEditor : MonoBehaviour {
    public Texture2D SourceTextureRef;
    public Texture2D SourceTextureCopyRef;

    public Texture2D SourceTextureRef_BackPage;
    public Texture2D SourceTextureCopyRef_BackPage;

    public RenderTexture renderTexture { get; set; }
    public RenderTexture FinalRT { get; set; }
    
    public Material blendMat;
    
    public Camera CameraTextRef;

    void Start() {
        // Both textures match SourceTextureRef, so the full-size copy back in CopyTextToSpineAtlas
        // fits.
        renderTexture = new RenderTexture(SourceTextureRef.width, SourceTextureRef.height, 0, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        FinalRT = new RenderTexture(SourceTextureRef.width, SourceTextureRef.height, 0, RenderTextureFormat.ARGB32);
        FinalRT.Create();

        CameraTextRef.targetTexture = renderTexture;
    }

    private void OnDestroy() {
        renderTexture.Release();
        Destroy(renderTexture);

        FinalRT.Release();
        Destroy(FinalRT);
    }

    [NaughtyAttributes.Button]
    public void CopyTextToSpineAtlas() {
        // Blit the text render texture over the spine texture
        blendMat.SetTexture("_MainTex", SourceTextureRef);
        blendMat.SetTexture("_OverlayTex", renderTexture);
        Graphics.Blit(null, FinalRT, blendMat);
        // Writes into the source page, so text from repeated calls builds up on it.
        Graphics.CopyTexture(FinalRT, 0, 0, 0, 0, SourceTextureRef.width, SourceTextureRef.height, SourceTextureRef, 0, 0, 0, 0);
    }

    public int GetFinalResolution(int original) {
        // Returns its argument unchanged.
        return original ;
    }

    [NaughtyAttributes.Button]
    public void ResetAtlas() {
        Graphics.CopyTexture(SourceTextureCopyRef, 0, 0, 0, 0, SourceTextureRef.width, SourceTextureRef.height, SourceTextureRef, 0, 0, 0, 0);
        Graphics.CopyTexture(SourceTextureCopyRef_BackPage, 0, 0, 0, 0, SourceTextureRef_BackPage.width, SourceTextureRef_BackPage.height, SourceTextureRef_BackPage, 0, 0, 0, 0);
    }

    public void CopyImageToFront(Texture img) {
        // The whole image is copied to a fixed offset and must fit inside the page at that
        // position.
        Graphics.CopyTexture(img, 0, 0, 0, 0, img.width, img.height, SourceTextureRef, 0, 0, GetFinalResolution(171), GetFinalResolution(2718));
    }

    public void CopyImageToBack(Texture img) {
        Graphics.CopyTexture(img, 0, 0, 0, 0, img.width, img.height, SourceTextureRef_BackPage, 0, 0, 0, GetFinalResolution(786));
    }
}
