/*
 * A reusable property row in the map editor's properties panel. The manager calls one Activate_
 * method on each row it uses. That method hides every child control, shows the one for the
 * property kind, fills it from the selected map object's stored data without firing change events,
 * and records the property id in LastStoredPropertyId. The UI callbacks later write edits under
 * that recorded id to whatever object UIPropertiesManager currently has selected, then mark the
 * save as changed. A callback on this row only makes sense after an Activate_ call has set that
 * id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPropertiesField : MonoBehaviour
{
    [Header("Property Fields")]
    public GameObject    SelectTargetLocation;
    public GameObject    SelectedLocation;
    public GameObject    Toggle;
    public TMP_Dropdown  EnumDropdown;
    public TMP_InputField InputField_Integers;

    [Header("Debug")]
    public MapData.StoredPropertyId LastStoredPropertyId; //stores which property this selectable is opened for

    /// <summary>
    /// Shows this row but hides all of its children, so only the control the calling Activate_
    /// method enables afterwards is visible and nothing from an earlier activation lingers.
    /// </summary>
    private void ActivateSelfAndResetFields()
    {
        gameObject.SetActive(true);
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }

    public void Activate_SelectLocationButton()
    {
        ActivateSelfAndResetFields();
        SelectTargetLocation.SetActive(true);
    }

    public void Activate_SelectedLocationText(MapObjectProperties mapObjectProperties)
    {
        ActivateSelfAndResetFields();
        SelectedLocation.SetActive(true);

        // Placeholder used when no TileLink0_Position data is stored; the floor is shown
        // one-based, so stored floor 0 reads "Floor Index: 1".
        string locationText = "Floor Index: -, Grid Position: -";
        var linkedPosData = mapObjectProperties.GetData_Position(MapData.StoredPropertyId.TileLink0_Position);
        if (linkedPosData != null)
            locationText = $"Floor Index: {linkedPosData.Floor + 1}, Grid Position: ({linkedPosData.X},{linkedPosData.Y})";

        SelectedLocation.GetComponentInChildren<TMP_Text>().text = locationText;
        LastStoredPropertyId                                     = MapData.StoredPropertyId.TileLink0_Position;
    }

    public void Activate_Toggle(MapObjectProperties mapObjectProperties, string title, MapData.StoredPropertyId id)
    {
        ActivateSelfAndResetFields();
        Toggle.SetActive(true);

        var storedBool = mapObjectProperties.GetData_Bool(id);
        // A missing bool is treated as off, so the cast below never sees null.
        storedBool ??= false;

        Toggle.GetComponentInChildren<TMP_Text>().text = title;
        Toggle.GetComponent<Toggle>().SetIsOnWithoutNotify((bool)storedBool);
        LastStoredPropertyId = id;
    }

    public void Activate_InputFieldIntegers(MapObjectProperties mapObjectProperties, string title, MapData.StoredPropertyId id)
    {
        ActivateSelfAndResetFields();
        InputField_Integers.gameObject.SetActive(true);

        var storedByte = mapObjectProperties.GetData_Byte(id);
        if (storedByte != null)
            InputField_Integers.SetTextWithoutNotify(((byte)storedByte).ToString());
        else
            InputField_Integers.SetTextWithoutNotify("");

        InputField_Integers.transform.GetChild(0).GetComponent<TMP_Text>().text = title;
        LastStoredPropertyId                                                   = id;
    }

    public void Activate_EnumDropdown<T>(MapObjectProperties mapObjectProperties, MapData.StoredPropertyId id) where T : Enum
    {
        ActivateSelfAndResetFields();
        EnumDropdown.gameObject.SetActive(true);

        var storedByte = mapObjectProperties.GetData_Byte(id);
        // An unset byte selects option 0. The option index is stored directly as the byte, so
        // option i corresponds to the i-th name returned by Enum.GetNames.
        storedByte ??= 0;

        string[] enumNames = Enum.GetNames(typeof(T));

        EnumDropdown.ClearOptions();
        for (int i = 0; i < enumNames.Length; i++)
            EnumDropdown.options.Add(new TMP_Dropdown.OptionData(enumNames[i]));

        EnumDropdown.SetValueWithoutNotify((int)storedByte);
        // SetValueWithoutNotify alone may leave the caption showing the previous option, so the
        // label is refreshed explicitly.
        EnumDropdown.RefreshShownValue(); //in case we want to reopen this panel
        LastStoredPropertyId = id;
    }

    public void OnValueChangedEnumDropdown(int v)
    {
        UIPropertiesManager.Instance.SelectedMapObject.AddOrUpdateProperty_Byte(LastStoredPropertyId, (byte)v);
        Creator.Instance.MarkSaveAsChanged();
    }

    public void OnInputField_IntegersChanged(string v)
    {
        // Input that isn't a byte, for example "300", "-1" or letters, is discarded by clearing
        // the field rather than stored.
        if (byte.TryParse(v, out var parsedByte)) 
        {
            Debug.Log(LastStoredPropertyId + ": " + parsedByte);
            UIPropertiesManager.Instance.SelectedMapObject.AddOrUpdateProperty_Byte(LastStoredPropertyId, parsedByte);
            Creator.Instance.MarkSaveAsChanged();
        }
        else
        {
            InputField_Integers.text = "";
        }
    }

    public void OnValueChangedToggle(bool v)
    {
        UIPropertiesManager.Instance.SelectedMapObject.AddOrUpdateProperty_Bool(LastStoredPropertyId, v);
        Creator.Instance.MarkSaveAsChanged();
    }

    public void EnableSelectTargetMode() => UIPropertiesManager.Instance.EnableSelectTargetMode();
}
