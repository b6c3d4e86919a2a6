/*
 * Drives the level creator's UI: a floor dropdown, plus a hero panel for each child of HeroesRoot.
 * Each panel's second child holds dropdowns for hero type, potions, equipment and runes at child
 * indices 1 to 4. On start and on every language change, it rebuilds all option lists in the
 * current language's font, waits for the creator to finish loading, then shows the stored spawn
 * data without firing change events. OnValueChanged locates the panel and field from sibling
 * indices and writes the choice back to the creator, with multi-select values stored as bitmasks
 * over option indices.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICreator : SingletonMonoBehaviour<UICreator>
{
    public GameObject HeroesRoot;
    public TMP_Dropdown FloorsDropdown;
    public GameObject ShowHeroSetupButton;

    void Start()
    {
        // Hero setup starts hidden with only its show button visible; Show_HeroSetup and
        // Hide_HeroSetup swap the two.
        HeroesRoot.SetActive(false);
        ShowHeroSetupButton.SetActive(true);
        UpdateDropdowns();
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged += UpdateDropdowns;
    }

    protected override void OnDestroy()
    {
        Assets.SimpleLocalization.Scripts.LocalizationManager.OnLocalizationChanged -= UpdateDropdowns;
        base.OnDestroy();
    }

    void UpdateDropdowns()
    {
        // A coroutine is needed because applying the stored values must wait for the creator's
        // load routine.
        StartCoroutine(UpdatingDropdowns());
    }

    IEnumerator UpdatingDropdowns()
    {
        // Options are set before waiting, so values are only applied to dropdowns that already
        // hold their full option lists.
        SetDropdownOptions();

        yield return new WaitUntil(() => Creator.Instance.LoadRoutineIsFinished);

        LoadValuesFromMemory();
    }

    void LoadValuesFromMemory()
    {
        // Spawn data is indexed by each panel's child position, so HeroesSpawnData needs at least
        // as many entries as HeroesRoot has children.
        MapData.CreatorHeroSpawnSetupData[] heroesSpawnDatas = Creator.Instance.HeroesSpawnData;
        for (int i = 0; i < HeroesRoot.transform.childCount; i++)
        {
            Transform root = HeroesRoot.transform.GetChild(i).transform.GetChild(1);

            TMP_Dropdown heroType = root.GetChild(1).GetComponent<TMP_Dropdown>();
            int indexOfNewHeroType = 0;
            // A HeroId equal to AssetId.Nill keeps option 0; otherwise, for example, library index
            // 2 shows as option 3.
            if (heroesSpawnDatas[i].HeroId != AssetId.Nill)
            {
                //Plus 1 because 0 is random
                indexOfNewHeroType = PrefabLibrary.GetIndexOfAsset(heroesSpawnDatas[i].HeroId, PrefabLibrary.Instance.AllAvailablePlayerCharacters) + 1;
            }
            // SetValueWithoutNotify keeps loading from firing the dropdown's change event.
            heroType.SetValueWithoutNotify(indexOfNewHeroType);

            TMP_Dropdown potions = root.GetChild(2).GetComponent<TMP_Dropdown>();
            SetValueToDropdown(potions, heroesSpawnDatas[i].PotionIds, PrefabLibrary.Instance.Potions);

            TMP_Dropdown equipment = root.GetChild(3).GetComponent<TMP_Dropdown>();
            SetValueToDropdown(equipment, heroesSpawnDatas[i].EquipmentIds, PrefabLibrary.Instance.Equipment);

            TMP_Dropdown runes = root.GetChild(4).GetComponent<TMP_Dropdown>();
            SetValueToDropdown(runes, heroesSpawnDatas[i].RuneIds, PrefabLibrary.Instance.Runes);
        }
    }

    void SetDropdownOptions()
    {
        // The current language's primary font goes on every text under the floor dropdown and on
        // every text under the hero panels, including inactive ones.
        TMP_FontAsset font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);

        foreach (TMP_Text buildingTooltip in FloorsDropdown.GetComponentsInChildren<TMP_Text>())
        {
            buildingTooltip.font = font;
        }
        string floorText = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Menu.Creator.Floor");
        // One label per area, numbered from 1. With MaxAreas 3, the options are the localized
        // floor word followed by 1, 2 and 3.
        string[] floors = new string[Creator.MaxAreas];
        for (int i = 0; i < Creator.MaxAreas; i++)
        {
            floors[i] = floorText + " " + (i + 1);
        }
        AddDropdownOptions(FloorsDropdown, floors);

        // The selection mirrors the map's active area index, which matches the option index
        // because both start at 0.
        FloorsDropdown.SetValueWithoutNotify(Map.Instance.ActiveMapAreaIndex);

        foreach (TMP_Text buildingTooltip in HeroesRoot.GetComponentsInChildren<TMP_Text>(true))
        {
            buildingTooltip.font = font;
        }
        for (int i = 0; i < HeroesRoot.transform.childCount; i++)
        {
            Transform inputs = HeroesRoot.transform.GetChild(i).transform.GetChild(1);

            // Option 0 is the localized Random entry, so hero type options are offset by one from
            // AllAvailablePlayerCharacters.
            string[] dropdownOptions = new string[PrefabLibrary.Instance.AllAvailablePlayerCharacters.Length + 1];
            dropdownOptions[0] = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Menu.Creator.Random");
            for (int j = 1; j < dropdownOptions.Length; j++)
            {
                var currentHeroClass = PrefabLibrary.Instance.AllAvailablePlayerCharacters[j - 1].GetComponent<CreatureClothes>().HeroClass;
                dropdownOptions[j] = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(currentHeroClass);
            }
            AddDropdownOptions(inputs.GetChild(1).GetComponent<TMP_Dropdown>(), dropdownOptions);

            // Potion, equipment and rune lists have no extra entry, so each option index equals
            // its library index.
            dropdownOptions = new string[PrefabLibrary.Instance.Potions.Length];
            for (int j = 0; j < dropdownOptions.Length; j++)
            {
                var title = PrefabLibrary.Instance.Potions[j].GetComponent<BasePower>().Title;
                dropdownOptions[j] = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(title);
            }
            AddDropdownOptions(inputs.GetChild(2).GetComponent<TMP_Dropdown>(), dropdownOptions);

            dropdownOptions = new string[PrefabLibrary.Instance.Equipment.Length];
            for (int j = 0; j < dropdownOptions.Length; j++)
            {
                var title = PrefabLibrary.Instance.Equipment[j].GetComponent<BasePower>().Title;
                dropdownOptions[j] = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(title);
            }
            AddDropdownOptions(inputs.GetChild(3).GetComponent<TMP_Dropdown>(), dropdownOptions);

            dropdownOptions = new string[PrefabLibrary.Instance.Runes.Length];
            for (int j = 0; j < dropdownOptions.Length; j++)
            {
                var title = PrefabLibrary.Instance.Runes[j].GetComponent<BasePower>().Title;
                dropdownOptions[j] = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(title);
            }
            AddDropdownOptions(inputs.GetChild(4).GetComponent<TMP_Dropdown>(), dropdownOptions);
        }
    }

    void SetValueToDropdown(TMP_Dropdown dropdown, System.Collections.Generic.List<AssetId> assetIds, GameObject[] prefabLibraryList)
    {
        // Builds a bitmask with bit i set for each library index i. For example, ids at indices 0
        // and 2 give 5, and an empty list gives 0.
        int value = 0;
        if (assetIds.Count > 0)
        {
            foreach (var id in assetIds)
            {
                int currentIndex = PrefabLibrary.GetIndexOfAsset(id, prefabLibraryList);

                // Because bits are combined with OR, a duplicate id sets the same bit only once.
                value |= (1 << currentIndex);
            }
        }

        dropdown.SetValueWithoutNotify(value);
    }

    void AddDropdownOptions(TMP_Dropdown heroes, string[] names)
    {
        var dropdown = heroes;
        // Clearing first keeps repeated language changes from appending duplicate options.
        dropdown.ClearOptions();

        System.Collections.Generic.List<TMP_Dropdown.OptionData> messages = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
        foreach (string item in names)
        {
            TMP_Dropdown.OptionData message = new TMP_Dropdown.OptionData(item);
            messages.Add(message);
        }
        dropdown.AddOptions(messages);
    }

    public void OnChangeFloor(int index)
    {
        Map.Instance.ActivateMapArea(index);
    }

    public void Deselect()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void Show_HeroSetup()
    {
        HeroesRoot.SetActive(true);
        ShowHeroSetupButton.SetActive(false);
    }

    public void Hide_HeroSetup()
    {
        HeroesRoot.SetActive(false);
        EventSystem.current.SetSelectedGameObject(null);
        ShowHeroSetupButton.SetActive(true);
    }

    public void OnValueChanged(TMP_Dropdown dropdown)
    {
        // The dropdown's grandparent is the hero panel, so its sibling index is the hero slot. The
        // dropdown's own sibling index picks the field, matching the layout built in
        // SetDropdownOptions.
        int index = dropdown.transform.parent.parent.GetSiblingIndex();
        int dropDownIndex = dropdown.transform.GetSiblingIndex();

        if (dropDownIndex == 1)
        {
            // The hero type value is passed unchanged, with option 0 being Random.
            Creator.Instance.SetHero(index, dropdown.value);
        }
        else if (dropDownIndex == 2)
        {
            int[] indices = GetSelectedIndicesFromMultiSelection(dropdown.value, dropdown.options.Count);
            // The id list is replaced with an empty one before SetPotion receives the selected
            // indices; the equipment and rune branches do the same.
            Creator.Instance.HeroesSpawnData[index].PotionIds = new System.Collections.Generic.List<AssetId>();
            Creator.Instance.SetPotion(index, indices);
        }
        else if (dropDownIndex == 3)
        {
            int[] indices = GetSelectedIndicesFromMultiSelection(dropdown.value, dropdown.options.Count);
            Creator.Instance.HeroesSpawnData[index].EquipmentIds = new System.Collections.Generic.List<AssetId>();
            Creator.Instance.SetEquipment(index, indices);
        }
        else if (dropDownIndex == 4)
        {
            int[] indices = GetSelectedIndicesFromMultiSelection(dropdown.value, dropdown.options.Count);
            Creator.Instance.HeroesSpawnData[index].RuneIds = new System.Collections.Generic.List<AssetId>();
            Creator.Instance.SetRunes(index, indices);
        }
        // The save is marked as changed on every call, even when the sibling index matches no
        // field.
        Creator.Instance.MarkSaveAsChanged();
    }

    int[] GetSelectedIndicesFromMultiSelection(int bitmaskValue, int optionCount)
    {
        System.Collections.Generic.List<int> selectedIndices = new System.Collections.Generic.List<int>();

        // Only the first optionCount bits are read; for example, value 6 with 4 options yields
        // indices 1 and 2.
        for (int i = 0; i < optionCount; i++)
        {
            int flag = 1 << i; //Shifting ones by 0 = 1, 1 = 00000010, 2 = 000000100, etc
            if ((bitmaskValue & flag) != 0) //Comparing 1 integer to another integer as binary code, 00000010 & 00011110 = true.
            {
                selectedIndices.Add(i);
            }
        }

        return selectedIndices.ToArray();
    }
}
