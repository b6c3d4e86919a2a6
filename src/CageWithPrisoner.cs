/*
 * A cage holding a prisoner hero. At start, unless a Creator instance exists, it picks the hero
 * prefab from the stored prisoner type. It spawns the hero at the cage cell plus
 * PrisonerSpawnOffset, draws it behind the cage and parents it beside the first active door, then
 * asks for help after 2 s. The first search runs UnlockHero. That records the hero's asset id in
 * Game.ReleasedHeroesFromCage, raises and fades the door, and then hides the prisoner. The cage
 * stays in ActiveEvents throughout.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CageWithPrisoner : Searchable
{
    public enum PrisonerType
    {
        Archer,
        Firemage,
        Knight,
        Lady,
        Prince,
        SavageWarrior,
        SpearWoman
    }

    public Transform[] AllCageDoors;
    public float TargetHeightOnUnlock = 6.5f;
    public Vector2Int PrisonerSpawnOffset;

    [Header("Debug")]
    public GameObject Prisoner;

    public bool IsOpen;

    public AudioClip[] OpenSfx;

    public PrisonerType MyPrisonerType
    {
        get
        {
            // The stored byte is cast directly to the enum, so 2 gives Knight; a missing value
            // falls back to Archer.
            byte? type = GetComponent<MapObjectProperties>().GetData_Byte(MapData.StoredPropertyId.PrisonerType_Byte);

            if (type != null)
            {
                return (PrisonerType)type.Value;
            }

            return PrisonerType.Archer;
        }
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, which lets the help message wait 2 s after
    /// spawning.
    /// </summary>
    private IEnumerator Start()
    {
        if (SingletonMonoBehaviour<Creator>.Instance)
        {
            yield break;
        }

        GameObject heroPrefab = null;

        switch (MyPrisonerType)
        {
            case PrisonerType.Archer:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.ArcherId);
                break;
            case PrisonerType.Firemage:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.FireMageId);
                break;
            case PrisonerType.Knight:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.KnightId);
                break;
            case PrisonerType.Lady:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.LadyId);
                break;
            case PrisonerType.Prince:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.PrinceId);
                break;
            case PrisonerType.SavageWarrior:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.SavagerId);
                break;
            case PrisonerType.SpearWoman:
                heroPrefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(PrefabLibrary.LancerId);
                break;
        }

        Vector2Int gridPos = GetComponent<MapObject>().GridPosition;

        gridPos += PrisonerSpawnOffset;

        Transform cageDoor = null;

        // The first door active in the hierarchy is used; its parent also becomes the prisoner's
        // parent.
        foreach (Transform t in AllCageDoors)
        {
            if (t.gameObject.activeInHierarchy)
            {
                cageDoor = t;
                break;
            }
        }

        Prisoner = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.SpawnCreatureAt(heroPrefab, gridPos.x, gridPos.y);
        // Sorting order -1 draws the prisoner behind the cage until UnlockHero restores 0.
        Prisoner.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>().sortingOrder = -1;
        Prisoner.transform.SetParent(cageDoor.parent);
        yield return new WaitForSeconds(2);
        string message = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.PrisonerSayHelp");
        SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(new MessageData(message, Prisoner.transform));
    }

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);

        // Only the first search unlocks; later ones just run base.Search.
        if (IsOpen)
        {
            return;
        }

        IsOpen = true;

        StartCoroutine(UnlockHero());
    }

    IEnumerator UnlockHero()
    {
        // Stays in ActiveEvents for the whole unlock, about 1.8 s in all, so turn flow waits.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        // Stores the id from the GlobalAssetId on the prisoner's clothes object.
        SingletonMonoBehaviour<Game>.Instance.ReleasedHeroesFromCage.Add(Prisoner.GetComponentInChildren<CreatureClothes>().GetComponent<GlobalAssetId>().Id);

        Transform cageDoor = null;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(OpenSfx);

        foreach (Transform t in AllCageDoors)
        {
            if (t.gameObject.activeInHierarchy)
            {
                cageDoor = t;
                break;
            }
        }

        float time = 1f;

        cageDoor.DOLocalMoveY(TargetHeightOnUnlock, time).SetEase(Ease.OutSine);

        // Waiting the full rise time makes the fade start only after the door reaches its height.
        yield return new WaitForSeconds(time);

        float fadeTime = 0.5f;

        cageDoor.GetComponent<SpriteRenderer>().DOFade(0, fadeTime).SetEase(Ease.InSine);

        Debug.Log("Activating hero not implemented: " + Prisoner.name);
        Prisoner.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>().sortingOrder = 0;

        yield return new WaitForSeconds(fadeTime);

        yield return new WaitForSeconds(0.3f);

        // Hidden after the fade plus a 0.3 s pause, just before leaving ActiveEvents.
        Prisoner.SetActive(false);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
