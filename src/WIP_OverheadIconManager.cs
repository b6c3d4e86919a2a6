/*
 * Shows a row of icons above a creature for its active status powers and extra actions. The
 * children of Root serve as a fixed pool of OverheadIcon objects. Each frame, UpdateTechnical
 * hides icons whose power the creature no longer lists and takes a free pooled icon for each newly
 * listed power. It then spaces all active icons evenly around the centre. Newly activated icons
 * snap straight to their slot, while the others glide there in OverheadIcon.Update.
 */
using Assets.SimpleLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows status effect icons above the player or enemy.
/// </summary>
public class OverheadIconManager : MonoBehaviour
{
    List<Sprite> Sprites = new List<Sprite>();

    List<BasePower> alreadyActiveEffects = new List<BasePower>();
    List<BasePower> newActiveEffects = new List<BasePower>();

    public GameObject Root;
    public float IconWidth = 1;

    public Creature CreatureRef { get; private set; }

    void Start()
    {
        CreatureRef = GetComponent<Creature>();
    }

    void Update()
    {
        UpdateGameplay();
        UpdateTechnical();
    }

    private void UpdateGameplay()
    {
        
    }

    void UpdateTechnical()
    {
        // A copy of the creature's status list is taken once, so every check below sees the same
        // set.
        List<BasePower> allPowers = new List<BasePower>(GetComponent<Creature>().ActiveStatusPowersForReference);

        alreadyActiveEffects.Clear();
        newActiveEffects.Clear();

        //Turn off stuff
        for (int i = 0; i < Root.transform.childCount; i++)
        {
            OverheadIcon icon = Root.transform.GetChild(i).GetComponent<OverheadIcon>();

            if (icon.gameObject.activeSelf)
            {
                // Each power already shown is recorded, so the next loop activates icons only for
                // powers that have none.
                alreadyActiveEffects.Add(icon.PowerRef);

                // An icon is hidden once its power leaves the creature's list, unless IsAnimating
                // reports true.
                if (!icon.IsAnimating() && !allPowers.Contains(icon.PowerRef))
                {
                    icon.Disappear();
                }
            }
        }
        for (int i = 0; i < allPowers.Count; i++)
        {
            BasePower currentPower = allPowers[i];
            if (!alreadyActiveEffects.Contains(allPowers[i]))
            {
                ActivateNewIcon(currentPower);
            }
        }

        //Turn on action icons
        for (int i = 2; i <= CreatureRef.PrimaryActions.Amount; i++)
        {
            ActivateNewIcon(SingletonMonoBehaviour<PrefabLibrary>.Instance.ExtraActionPowerPrefab.GetComponent<BasePower>());
        }

        //Set the grid
        int activeIconCount = 0;
        // Counted after the activations above, so new icons take part in the centring.
        for (int i = 0; i < Root.transform.childCount; i++)
        {
            if (Root.transform.GetChild(i).GetComponent<OverheadIcon>().gameObject.activeSelf)
            {
                activeIconCount++;
            }
        }

        float currentPos = 0;
        for (int i = 0; i < Root.transform.childCount; i++)
        {
            OverheadIcon icon = Root.transform.GetChild(i).GetComponent<OverheadIcon>();

            if (icon.gameObject.activeSelf)
            {
                // Slot = index×width + width/2 − count×width/2. With three icons of width 1 this
                // gives −1, 0 and 1, centred on Root.
                icon.GridSlot = currentPos * IconWidth;

                icon.GridSlot += IconWidth / 2f;
                icon.GridSlot -= activeIconCount * IconWidth / 2f;

                currentPos++;

                if (newActiveEffects.Contains(icon.PowerRef))
                {
                    icon.SetGridPositionImmediately();
                }
            }
        }
    }

    private void ActivateNewIcon(BasePower power)
    {
        // Takes the first inactive child. When every child is active, the power gets no icon.
        OverheadIcon chosenIcon = null;
        for (int i = 0; i < Root.transform.childCount; i++)
        {
            OverheadIcon icon = Root.transform.GetChild(i).GetComponent<OverheadIcon>();
            if (!icon.gameObject.activeSelf)
            {
                chosenIcon = icon;
                break;
            }
        }

        if (chosenIcon != null)
        {
            chosenIcon.gameObject.SetActive(true);
            chosenIcon.PowerRef = power;
            chosenIcon.GetComponent<SpriteRenderer>().sprite = power.OverheadStatusIcon;
            chosenIcon.Appear();

            newActiveEffects.Add(chosenIcon.PowerRef);
        }
    }
}

/// <summary>
/// A single pooled icon. The manager assigns GridSlot and PowerRef at runtime, and both are
/// NonSerialized, so neither is saved with the object.
/// </summary>
public class OverheadIcon : MonoBehaviour
{
    [NonSerialized]
    public float GridSlot;
    [NonSerialized]
    public BasePower PowerRef;

    public GameObject TooltipRoot;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Appear()
    {
        gameObject.SetActive(true);
    }

    public bool IsAnimating()
    {
        return false;
    }

    public void Disappear()
    {
        gameObject.SetActive(false);
    }

    public void SetGridPositionImmediately()
    {
        transform.localPosition = new Vector3(GridSlot, 0, 0);
    }

    void Update()
    {
        Vector3 desiredPos = new Vector3(GridSlot, 0, 0);
        // Each frame covers deltaTime×6 of the remaining distance to the slot, an ease-out that
        // depends on frame rate. The y and z positions stay at 0.
        transform.localPosition = Vector3.Lerp(transform.localPosition, desiredPos, Time.deltaTime * 6f);
    }
}
