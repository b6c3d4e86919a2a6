/*
 * A collapsible group of prefabs in the creator. ExpandOrCollapseItems flips IsExpanded, shows or
 * hides PrefabGroupRoot, and mirrors the expand button vertically: y scale -1 when expanded, 1
 * when collapsed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class UICreatorPrefabGroup : MonoBehaviour
{
    public Transform PrefabGroupRoot;
    
    [Header("Debug")]
    public bool IsExpanded = true;
    
    public TMP_Text GroupNameText;

    public RectTransform ExpandButton;

    public void ExpandOrCollapseItems()
    {
        IsExpanded = !IsExpanded;
        
        PrefabGroupRoot.gameObject.SetActive(IsExpanded);
        
        var targetScale = ExpandButton.localScale;
        if (IsExpanded == true)
        {
            targetScale.y = -1;
        }
        else
        {
            targetScale.y = 1;
        }
        ExpandButton.localScale = targetScale;
    }
}
