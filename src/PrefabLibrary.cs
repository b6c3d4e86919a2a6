/*
 * Holds prefab references assigned in the inspector and a set of static AssetId values, and finds
 * prefabs by AssetId. Each lookup scans one or more arrays in order and compares the id against
 * the GlobalAssetId component of each element. Find searches player characters, then summon
 * creatures, then AllPrefabs. The other lookups each search a single array, returning null, or -1
 * for GetIndexOfAsset, when nothing matches. Only Find's AllPrefabs pass tolerates an element
 * without the component; every other scan reads the component straight away.
 */
using UnityEngine;

public class PrefabLibrary : SingletonMonoBehaviour<PrefabLibrary>
{
    /// <summary>
    /// Fixed ids passed to Find and the typed lookups; a lookup succeeds only when one equals the
    /// Id on some prefab's GlobalAssetId.
    /// </summary>
    public static AssetId BarbarianId = new AssetId(133788630952394401);
    public static AssetId DwarfId = new AssetId(133788630952691650);
    public static AssetId WizardId = new AssetId(133788630739585721);
    public static AssetId ArcherId = new AssetId(133788630952178648);
    public static AssetId LancerId = new AssetId(133788630957047079);
    public static AssetId KnightId = new AssetId(133788630955632608);
    public static AssetId FireMageId = new AssetId(133788630955321355);
    public static AssetId SavagerId = new AssetId(133788630956732047);
    public static AssetId LadyId = new AssetId(133788630955960147);
    public static AssetId PrinceId = new AssetId(133788630956258043);
    public static AssetId SkeletonChickenId = new AssetId(133788628131218862);
    public static AssetId SkeletonChickenExplosiveId = new AssetId(133941192961030529);
    public static AssetId MummyBasicId = new AssetId(133788628130915557);
    public static AssetId ChestMonsterId = new AssetId(134026070307725091);
    public static AssetId ExitId = new AssetId(133803156506167066);
    public static AssetId StairsId = new AssetId(133839613608153363);
    public static AssetId SecretDoorId = new AssetId(133808137783786823);
    public static AssetId HealingPotionId = new AssetId(133841143651852155);
    public static AssetId BodyDamageEquipmentId = new AssetId(133879341388727008);
    public static AssetId LightOrbEquipmentId = new AssetId(133879413579487708);
    public static AssetId TeleportArtifactId = new AssetId(133880014346165449);
    public static AssetId FinalQuestId = new AssetId(133964709870076731);


    /// <summary>
    /// Header and Space only group these fields in the Unity inspector.
    /// </summary>
    [Header("General")]
    public GameObject MapObjectSlotOnBoard;
    public GameObject CreatureTemplate;
    public GameObject SecretDoor;


    [Header("Props")]
    public GameObject Coin;
    public GameObject UICoin;
    public GameObject PickTargetAndAdjacent_VisualHelper;
    public GameObject TargetDirection_VisualHelper;
    public GameObject Herocamp_OverheadIcon;
    public GameObject SpecialItem_SilverKey;
    public GameObject SpecialItem_GoldKey;
    public GameObject SpecialItem_MirrorKey;



    [Space] public GameObject[] Equipment;
    public GameObject[] Potions;
    public GameObject[] Artifacts;
    public GameObject[] Runes;
    public GameObject[] TreasureCards;

    public GameObject[] AllAvailablePlayerCharacters;
    public GameObject[] AllSummonCreatures;
    public GameObject[] AllPrefabs;

    public GameObject OverwhelmPowerPrefab;
    public GameObject ExtraActionPowerPrefab;
    public GameObject SkipTurnPowerPrefab;

    /// <summary>
    /// Works on any array and returns the first element, in array order, whose root GlobalAssetId
    /// matches, or null.
    /// </summary>
    public GameObject FindGlobalAssetidInList(AssetId id, GameObject[] list)
    {
        for (var i = 0; i < list.Length; i++)
        {
            var asset = list[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return list[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Search order decides the result: if the same id appears in more than one array, the player
    /// character wins over the summon, and the summon wins over AllPrefabs.
    /// </summary>
    public GameObject Find(AssetId id)
    {
        for (var i = 0; i < AllAvailablePlayerCharacters.Length; i++)
        {
            var asset = AllAvailablePlayerCharacters[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return AllAvailablePlayerCharacters[i];
            }
        }
        
        for (var i = 0; i < AllSummonCreatures.Length; i++)
        {
            var asset = AllSummonCreatures[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return AllSummonCreatures[i];
            }
        }

        for (var i = 0; i < AllPrefabs.Length; i++)
        {
            // A prefab without the component is logged with its name and the requested id, then
            // skipped, so the search continues past it.
            if (AllPrefabs[i].GetComponent<GlobalAssetId>() == null)
            {
                Debug.Log("problem " + AllPrefabs[i].name + ":" + id.Id.ToString());
                continue;
            }

            var asset = AllPrefabs[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return AllPrefabs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Static, and unlike the other lookups it also searches child objects for the component and
    /// compares the raw Id values. It returns the position of the match, for example 2 when the
    /// third element matches, or -1.
    /// </summary>
    public static int GetIndexOfAsset(AssetId assetId, GameObject[] list)
    {
        for (var i = 0; i < list.Length; i++)
        {
            var asset = list[i].GetComponentInChildren<GlobalAssetId>();
            if (asset.Id.Id == assetId.Id)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Same scan as Find's first stage, limited to player characters.
    /// </summary>
    public GameObject FindCharacter(AssetId id)
    {
        for (var i = 0; i < AllAvailablePlayerCharacters.Length; i++)
        {
            var asset = AllAvailablePlayerCharacters[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return AllAvailablePlayerCharacters[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Each typed lookup below scans only its own inspector array and returns the first match or
    /// null.
    /// </summary>
    public GameObject FindPotion(AssetId id)
    {
        for (var i = 0; i < Potions.Length; i++)
        {
            var asset = Potions[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return Potions[i];
            }
        }

        return null;
    }

    public GameObject FindEquipment(AssetId id)
    {
        for (var i = 0; i < Equipment.Length; i++)
        {
            var asset = Equipment[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return Equipment[i];
            }
        }

        return null;
    }

    public GameObject FindRune(AssetId id)
    {
        for (var i = 0; i < Runes.Length; i++)
        {
            var asset = Runes[i].GetComponent<GlobalAssetId>();
            if (asset.Id == id)
            {
                return Runes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The local named gameObject holds the GlobalAssetId component, not a GameObject.
    /// </summary>
    public GameObject FindTreasure(AssetId id)
    {
        for (var i = 0; i < TreasureCards.Length; i++)
        {
            var gameObject = TreasureCards[i].GetComponent<GlobalAssetId>();
            if (gameObject.Id == id)
            {
                return TreasureCards[i];
            }
        }

        return null;
    }
}
