/*
 * A palette entry that, on pointer release, hands its prefab to the creator cursor and, if the
 * library is open, closes it one frame later. PrefabRef is not serialized and is set by
 * UIPrefabLibrary when it fills the palette.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UIPrefabLibraryItem : MonoBehaviour, IPointerUpHandler, IEventSystemHandler, IPointerDownHandler
{
    public RawImage ImageRef;
    [System.NonSerialized]
    public MapPrefab PrefabRef;
    public TMP_Text Info;

    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void OnPointerUp(PointerEventData eventArgs)
    {
        SingletonMonoBehaviour<CreatorCursor>.Instance.SelectPrefab(PrefabRef.gameObject);

        // The prefab is selected in any case; the close happens only when the library is active in
        // the hierarchy.
        if (SingletonMonoBehaviour<UIPrefabLibrary>.Instance.UIRoot.activeInHierarchy)
        {
            StartCoroutine(DelayClose());
        }
    }

    IEnumerator DelayClose() // This is to wait UIPrefabLibrary to close
    {
        // Waits one frame before hiding.
        yield return null;
        SingletonMonoBehaviour<UIPrefabLibrary>.Instance.Hide();
    }
}
