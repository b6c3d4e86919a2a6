/*
 * Shows an overhead attribute icon above a map object, optionally crossed with a red X, and holds
 * a slot in the turn system's active events until it finishes. HelpePlay takes a pooled instance
 * from the effects manager, sets the sprite and X, and calls Play, which registers it. Update then
 * unregisters and stops it.
 */
using UnityEngine;

public class CardTriggerEffect : IVisualEffect
{
    public GameObject AttributeIcon;
    public GameObject RedXIcon;

    public override void Play()
    {
        gameObject.SetActive(true);
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
    }

    void Update()
    {
        // normalizedTime reaches 1 once the first layer's current state has played through once.
        // The effect then leaves ActiveEvents, and Stop recycles it.
        if (AttributeIcon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
            Stop();
        }
    }

    public static CardTriggerEffect HelpePlay(Sprite newSprite, MapObject mapObject, bool showX)
    {
        Vector3 position = mapObject.transform.position;
        CreatureClothes c = mapObject.GetComponentInChildren<CreatureClothes>();
        if (c != null && c.CustomOverheadIconsPosition != null)
            position = c.CustomOverheadIconsPosition.transform.position;
        GameObject ie = VisualEffectsManagement.Instance.GetEffect("CardTriggerEffect", position);

        ie.GetComponent<CardTriggerEffect>().AttributeIcon.GetComponent<SpriteRenderer>().sprite = newSprite;

        if (showX)
        {
            ie.GetComponent<CardTriggerEffect>().RedXIcon.SetActive(true);
        }
        else
        {
            ie.GetComponent<CardTriggerEffect>().RedXIcon.SetActive(false);
        }

        ie.GetComponent<IVisualEffect>().Play();

        return ie.GetComponent<CardTriggerEffect>();
    }
}
