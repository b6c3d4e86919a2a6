/*
 * When searched, the chest hops up and back, then opens and reveals the special item it stores.
 * Opening swaps the Closed objects for the Opened ones and adds the stored loot id to the game's
 * collected list. It then spawns the matching key prefab under a root chosen by the object's
 * rotation, and scales and moves that root out while a particle effect plays. The loot id, root,
 * end position, particle system and mirror scale are looked up on each access rather than cached.
 * The chest adds itself to the turn system's ActiveEvents when the search starts and removes
 * itself two seconds after the reveal.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using Assets.SimpleLocalization.Scripts;
using EPOOutline;
using System.Collections;
using static UnityEngine.EventSystems.EventTrigger;

public class ChestSpecialItems : Searchable
{
    /// <summary>
    /// MyLoot casts the stored byte straight to this enum, so member order fixes the stored
    /// numbers: None is 0, SilverKey 1, GoldKey 2, MirrorKey 3, and so on up to SpecialChest 6.
    /// </summary>
    public enum SpecialLootId : byte
    {
        None,
        SilverKey,
        GoldKey,
        MirrorKey,
        VeziLootChest,
        IdolTowerChest,
        SpecialChest
    }

    public AudioClip[] OpenSound;
    public AudioClip[] SpecialSound;


    public GameObject[] Closed;
    public GameObject[] Opened;

    [Header("Special Item Appearing Animation")]
    public Transform[] SpecialItemRoots;
    public Vector2[] EndLocalPositions;
    public ParticleSystem[] ParticleSystems;
 
    /// <summary>
    /// Reads the SpecialItem byte from MapObjectProperties on every access; when the property is
    /// absent the chest counts as holding None.
    /// </summary>
    public SpecialLootId MyLoot
    {
        get
        {
            byte? foundLoot = GetComponent<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.SpecialItem_Byte);
            if (foundLoot != null)
            {
                return (SpecialLootId)foundLoot;
            }
            else
                return SpecialLootId.None;
        }
    }

    /// <summary>
    /// SpecialItemRoots, EndLocalPositions and ParticleSystems are parallel arrays indexed by the
    /// active rotation index, so each needs an entry for every rotation the object can take.
    /// </summary>
    public Transform SpecialItemRoot
    {
        get
        {
            return SpecialItemRoots[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }
    public Vector2 EndLocalPosition
    {
        get
        {
            return EndLocalPositions[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }

    public ParticleSystem ParticleSystem
    {
        get
        {
            return ParticleSystems[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }
    /// <summary>
    /// Any nonzero rotation index mirrors the item horizontally: index 0 gives (1, 1, 1), index 1
    /// gives (-1, 1, 1).
    /// </summary>
    public Vector3 TargetScale
    {
        get
        {
            if (GetComponent<MapObjectRotation>().ActiveRotationIndex != default(byte))
            {
                return new Vector3(-1f, 1, 1);
            }
            else
            {
                return Vector3.one;
            }
        }
    }

    /// <summary>
    /// Only the three key ids map to a prefab; None and the chest ids fall through to null.
    /// </summary>
    public GameObject SpecialItemPrefab
    {
        get
        {
            switch (MyLoot)
            {                
                case SpecialLootId.SilverKey:
                    return SingletonMonoBehaviour<PrefabLibrary>.Instance.SpecialItem_SilverKey;                    
                case SpecialLootId.GoldKey:
                    return SingletonMonoBehaviour<PrefabLibrary>.Instance.SpecialItem_GoldKey;                    
                case SpecialLootId.MirrorKey:
                    return SingletonMonoBehaviour<PrefabLibrary>.Instance.SpecialItem_MirrorKey;                    
            }

            return null;
        }
    }
    public float UpAnimationDistance = 0.2f;
    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        Vector2 StartPosition = this.transform.position;
        Vector2 UpPosition = (StartPosition + (Vector2.up * UpAnimationDistance));

        // Two 0.1 s moves run back to back, up by UpAnimationDistance (0.2 by default) with
        // OutSine and back down with InOutExpo, so the reveal starts about 0.2 s after the search.
        DG.Tweening.Sequence mySequence = DG.Tweening.DOTween.Sequence();

        mySequence.Append(transform.DOMove(UpPosition, 0.1f).SetEase(Ease.OutSine));
        mySequence.Append(transform.DOMove(StartPosition, 0.1f).SetEase(Ease.InOutExpo));
        
        mySequence.AppendCallback(() =>
        {            
            OnAnimationCompleted(eventArguments);
        });
        
    }

    private void OnAnimationCompleted(EventArguments eventArguments)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSound);

        SearchArgs searchArgs = eventArguments as SearchArgs;

        Transform target = null;

        if (searchArgs != null)
        {
            target = searchArgs.CreatureRef.transform;
        }

        for(int i = 0; i < Opened.Length; i++)
        {
            Opened[i].SetActive(true);
        }

        for (int i = 0; i < Closed.Length; i++)
        {
            Closed[i].SetActive(false);
        }

        // Records whatever id MyLoot reads at this moment, including None.
        SingletonMonoBehaviour<Game>.Instance.SpecialItemsCollected.Add(MyLoot);
        //Show Special Item

        float flyTimeLength = 1.5f;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SpecialSound);

        // The item sits at its root's local origin, so the scale and move tweens on the root carry
        // the item along with them.
        GameObject go = Instantiate(SpecialItemPrefab, SpecialItemRoot);
        go.transform.localPosition = Vector2.zero;

        SpecialItemRoot.DOScale(TargetScale, flyTimeLength).SetEase(Ease.OutSine);
        SpecialItemRoot.DOLocalMove(EndLocalPosition, flyTimeLength).SetEase(Ease.InOutSine);

        ParticleSystem.Play();

        // The 2 s wait outlasts the 1.5 s fly tweens, so the chest stays in ActiveEvents until the
        // reveal has finished.
        StartCoroutine(DelayExit());
    }

    private IEnumerator DelayExit()
    {
        yield return new WaitForSeconds(2f);

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
