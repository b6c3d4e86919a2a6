/*
 * Lets the owner copy a hero card from another hero. VerifyCaRun requires a hero target other than
 * the owner that has at least one learnable card. UseRoutine opens UIChooseCardScreen with those
 * cards. OnCompleted unhooks from the screen and hides it. It then sends an AddNewPower command
 * through PlayerInput, which is how the chosen power gets added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rune_DuplicateCardPower : BasePower
{
	/// <summary>
	/// Stored by UseRoutine so that OnCompleted, which runs later, knows which creature the card
	/// was copied from.
	/// </summary>
	private Creature TargetCreature;

	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		Creature creature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
		// The checks do not return early, so one target can add several InvalidTarget errors. For
		// example, an empty tile also fails the owner check when the owner is null.
		if (creature == null || creature.Team != CreatureTeamId.Heroes)
		{
			errors.Add(FunctionResultId.InvalidTarget);
		}

		if (creature == OwnerRef.GetComponent<Creature>())
        {
			errors.Add(FunctionResultId.InvalidTarget);
		}

		if (creature != null && GetAvailablePowers(creature).Count == 0)
		{
			errors.Add(FunctionResultId.InvalidTarget);
		}
	}

	public override void Initialize()
	{
	}

    /// <summary>
    /// A power is learnable when its original prefab's GlobalAssetId matches one of the target's
    /// CreatureClothes.HeroCards.
    /// </summary>
    private List<PowerSlot> GetAvailablePowers(Creature targetCreature)
    {
        List<PowerSlot> result = new List<PowerSlot>();
        for (int i = 0; i < targetCreature.Powers.Count; ++i)
        {
            BasePower power = targetCreature.Powers[i].OriginalPrefabRef.GetComponent<BasePower>();
            if (IsHeroCardToLearn(power, targetCreature))
            {
                result.Add(targetCreature.Powers[i]);
            }
        }
        return result;
    }

	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		yield return null;

        // In a Steam lobby, only the machine whose local player owns the caster shows the chooser.
        // Other machines stop here and never enter ActiveEvents.
        if (SingletonMonoBehaviour<SteamLobby>.Instance != null
            && SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby()
            && SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef != args.Caster.GetComponent<Creature>().PlayerOwnerRef)
        {
            yield break;
        }

		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
		List<PowerSlot> availablePowers = GetAvailablePowers(TargetCreature);
		// The power stays in ActiveEvents until the player picks a card and OnCompleted runs.
		SingletonMonoBehaviour<UIChooseCardScreen>.Instance.Show(availablePowers, true);
        SingletonMonoBehaviour<UIChooseCardScreen>.Instance.OnCompleted += OnCompleted;
	}

	private bool IsHeroCardToLearn(BasePower prefabPower, Creature targetCreature)
	{
		CreatureClothes creatureClothes = targetCreature.GetComponentInChildren<CreatureClothes>();
		for (int i = 0; i < creatureClothes.HeroCards.Length; ++i)
		{
			if (creatureClothes.HeroCards[i].GetComponent<GlobalAssetId>().Id == prefabPower.GetComponent<GlobalAssetId>().Id)
			{
                return true;
			}
        }
        return false;
    }

	private void OnCompleted(BasePower power)
	{
		// Unhooking first stops this handler from running again on a later use of the screen.
		SingletonMonoBehaviour<UIChooseCardScreen>.Instance.OnCompleted -= OnCompleted;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        SingletonMonoBehaviour<UIChooseCardScreen>.Instance.Hide(true);
		AssetId learnPowerId = GetComponent<GlobalAssetId>().Id;
		// When no power is chosen (null), the command carries this power's own id and AssetId.Nill
		// as the source creature.
		AssetId targetCreatureId = AssetId.Nill;
		if (power != null)
		{
            learnPowerId = power.GetComponent<GlobalAssetId>().Id;
            targetCreatureId = TargetCreature.GetComponentInChildren<CreatureClothes>().GetComponent<GlobalAssetId>().Id;
		}
        // The owner's player id is cast to byte to fit the command.
        InputActions.AddNewPower_InputCommand command = new InputActions.AddNewPower_InputCommand
		{
			PlayerId = (byte)OwnerRef.GetComponent<Creature>().PlayerOwnerRef.Id,
			PowerId = learnPowerId,
			CopiedFromCreature = targetCreatureId
		};
        SingletonMonoBehaviour<PlayerInput>.Instance.PerformCommand(command);
	}
}
