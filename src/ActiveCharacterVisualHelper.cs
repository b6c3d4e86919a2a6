/*
 * Each frame, places a marker above the character whose turn it is and shows it only when the
 * interface is visible, no hero is trapped inside the skull, an active character exists, the turn
 * order is not animating and this is not a video build.
 */
using UnityEngine;

public class ActiveCharacterVisualHelper : SingletonMonoBehaviour<ActiveCharacterVisualHelper>
{
    public GameObject ActiveCharacterRoot;

    /// <summary>
    /// Added to the overhead icon anchor in world units; the default puts the marker 1.5 units
    /// above it.
    /// </summary>
    public Vector2 Offset = new Vector2(0, 1.5f);
    // Start is called before the first frame update
    void Start()
    {
        ActiveCharacterRoot.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        bool useThis = false;
        if (SingletonMonoBehaviour<GameBoot>.Instance.ShouldInterfaceBeVisible == false)
        {
            useThis = false;
        }
        else if (SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull != null)
        {
            useThis = false;
        }
        else if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter != null && SingletonMonoBehaviour<CharacterTurnSystem>.Instance.IsAnimatingTurnOrder == false)
        {
            useThis = true;

            // Converting the anchor position to Vector2 drops z, so the marker is placed at z
            // zero.
            Vector2 pos = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponentInChildren<CreatureClothes>().CustomOverheadIconsPosition.transform.position;
            transform.position = pos + Offset;
        }
        else
        {
            useThis = false;
        }

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild == true)
        {
            useThis = false;
        }

        // SetActive is called only when the wanted state differs from the current one.
        if (useThis != ActiveCharacterRoot.activeSelf)
        {
            this.ActiveCharacterRoot.SetActive(useThis);
        }
    }
}
