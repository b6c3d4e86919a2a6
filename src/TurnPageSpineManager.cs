using UnityEngine;
using Spine.Unity;

public class TurnPageSpineManager : MonoBehaviour
{
    [SpineAttachment]
    public string gunKey = "gun";

    public Material sourceMaterial;
    public Sprite gunSprite;

    [SpineSlot]
    public string gunSlot;

    public SkeletonAnimation SkeletonAnimationRef;

    public int PageIndex;

    void Start()
    {
        SwapImage(gunSprite);
    }

    /// <summary>Creates a separate <see cref="Spine.Attachment"/> instance and swaps the attachment copy using the provided texture. The <see cref="Spine.Attachment.Name"/> of the resulting copy is unchanged.</summary>
    public void SwapImage(Sprite img)
    {
        Spine.Skeleton skeleton = SkeletonAnimationRef.skeleton;
        Spine.Skin skin = new Spine.Skin(gunKey);
        int slotIndex = skeleton.FindSlot(gunSlot).Data.Index;

        Spine.Attachment originalAttachment = skeleton.Data.DefaultSkin.GetAttachment(slotIndex, gunKey);
        Spine.Attachment newAttachment = Spine.Unity.AttachmentTools.AttachmentCloneExtensions.GetRemappedClone(originalAttachment, img, sourceMaterial);

        if (newAttachment != null)
        {
            skin.SetAttachment(slotIndex, gunKey, newAttachment);
            skeleton.SetSkin(skin);
        }

        skeleton.SetSlotsToSetupPose();
    }
}
