/*
 * Holds an upgrade prefab for a level-up choice and shows the prefab's object name as its title.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpSlot : MonoBehaviour
{
    public GameObject UpgradePrefab;
    public TMP_Text Title;
    public TMP_Text Description;
    public Image Image;

    public void SetUpgradePrefab(GameObject upgPrefab)
    {
        this.UpgradePrefab = upgPrefab;
        this.Title.text = upgPrefab.gameObject.name;
    }

    public void OnPlayerChooseThisUpgrade()
    {

    }
}
