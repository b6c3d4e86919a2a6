/*
 * Tracks whether the owner is surrounded by enough orthogonally adjacent enemies and, while it is,
 * makes weapon hits against it deal extra damage. Deaths, position changes and summons call
 * UpdateSitutation, which reruns IsOverwhelmed and adds or removes the status icon only when
 * AmIOverwhelmed flips. OnBeforeApplyDamageSource reads that stored flag rather than scanning
 * again. The flag also decides visibility in hand, and the power reports itself as a negative
 * effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverwhelmPower : BasePower
{
	/// <summary>
	/// A flat bonus per hit. The attacker's HeroAttributes.BonusOverwhelmDamage is added on top of
	/// it.
	/// </summary>
	public int ExtraDamage;
	
	/// <summary>
	/// Changed only by UpdateSitutation, so it holds the result of the last scan.
	/// </summary>
	bool AmIOverwhelmed;
	
	public override string GetTooltipDescription(string baseText) // Use this for more accurate tooltips. Ignored if translated.
	{
		// These thresholds match IsOverwhelmed: width 1 needs 2 enemies, width 2 needs 3, and
		// width 3 needs 4. Any other width shows 2 here, while IsOverwhelmed returns false for it.
		int maxAllies = 2;
		
		if (OwnerRef.Size.x == 2)
			maxAllies = 3;
		
		if (OwnerRef.Size.x == 3)
			maxAllies = 4;
		
		return string.Format(baseText, ExtraDamage, maxAllies);
	}
	
	public override string GetHoverTooltipDescription(string baseText, Creature hoverCreature) // Use this for more accurate tooltips when hovering over a creature.
	{
		int maxAllies = 2;
		
		if (OwnerRef.Size.x == 2)
			maxAllies = 3;
		
		if (OwnerRef.Size.x == 3)
			maxAllies = 4;
		
		return string.Format(baseText, ExtraDamage, maxAllies);
	}
	
	public override void Initialize()
    {
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
		
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
		
		// Summons reuse the position handler because a newly placed creature may occupy a
		// neighbouring tile.
		SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnSummoned, CreatureChangedPosition, this);
    }
	
	public override bool ShouldBeVisibleAtHand()
	{
		return AmIOverwhelmed;
	}
	
	public override bool IsPositiveEffect()
	{
		return false;
	}
	
	void CreatureDied(EventArguments args)
	{
		CreatureDiedEventData consData = args as CreatureDiedEventData;
			
		// This runs before the owner check. When the owner itself died, IsOverwhelmed returns
		// false, so the flag and status icon clear before the handlers unsubscribe.
		UpdateSitutation();

		// Special case for when this creature died.
		if (OwnerRef.GetComponent<Creature>() == consData.CreatureRef)
		{
			SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
			SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
			SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
			SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnSummoned, CreatureChangedPosition, this);
		}
	}
	
	void CreatureChangedPosition(EventArguments eventArgs)
	{
		UpdateSitutation();
	}
	
	void OnBeforeApplyDamageSource(EventArguments args) // Here we're subscribed to the event when an attack is staged but not yet applied. Apply any damage and bonus modifiers here.
	{
		DamageSourceEventArgs consData = args as DamageSourceEventArgs;

		// The bonus applies only to weapon-card hits on the owner while the stored flag is set.
		if (consData.Defender == OwnerRef)
		if (consData.CardUsed != null && consData.CardUsed.IsWeaponCard())
		if (AmIOverwhelmed)
		{
			consData.BonusDamage += ExtraDamage;
			
			// The bonus is read from a HeroAttributes component found among the attacker's
			// children.
			HeroAttributes heroAttributes = consData.Attacker.GetComponentInChildren<HeroAttributes>();
			
			consData.BonusDamage += heroAttributes.BonusOverwhelmDamage;
		}
	}
	
	void UpdateSitutation()
	{
		if (IsOverwhelmed())
		{
			if (!AmIOverwhelmed)
			{
				AmIOverwhelmed = true;
				
				AddAsActiveStatusPower();
			}
		}
		else
		{
			if (AmIOverwhelmed)
			{
				AmIOverwhelmed = false;
				
				RemoveAsActiveStatusPower();
			}
		}
	}
	
	public bool IsOverwhelmed()
	{
		List<Creature> allMeleeTargets = new List<Creature>();
		
		if (OwnerRef.GetComponent<Health>().IsDead)
			return false;
		
		MapArea mapRef = OwnerRef.GetComponentInParent<MapArea>();
		
		if (mapRef == null)
			return false;
		
		// The loops cover the owner's footprint plus a one-tile border. For a 1x1 owner that is a
		// 3x3 block, and after skipping the four corners, 5 positions remain, the owner's own tile
		// among them.
		for (int x = -1; x <= OwnerRef.Size.x; x++)
		{
			for (int y = -1; y <= OwnerRef.Size.y; y++)
			{
				if (x == -1 && y == -1) // Ignore diagonals.
					continue;
				
				if (x == OwnerRef.Size.x && y == -1) // Ignore diagonals.
					continue;
				
				if (x == -1 && y == OwnerRef.Size.y) // Ignore diagonals.
					continue;
				
				if (x == OwnerRef.Size.x && y == OwnerRef.Size.y) // Ignore diagonals.
					continue;
				
				Vector2Int targetTile = OwnerRef.GridPosition + new Vector2Int(x, y);
				
				// Border tiles outside the board are skipped before the tile lookup.
				if (!SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(targetTile.x, targetTile.y))
					continue;
				
				Creature creature = mapRef.TileAt<Creature>(targetTile, false);
				
				if (creature == null)
					continue;
				
				if (creature == null)
					continue;
				
				// Dummy creatures never count toward being surrounded.
				if (creature.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy)
					continue;
				
				if (!OwnerRef.GetComponent<Creature>().AreEnemies(creature))
					continue;
				
				// A large enemy that covers several border tiles is counted once.
				if (!allMeleeTargets.Contains(creature))
					allMeleeTargets.Add(creature);
			}
		}
		
		// The owner needs one more distinct enemy than its width. For example, a 2-wide owner with
		// three different adjacent enemies is overwhelmed, and one with two is not.
		if (OwnerRef.Size.x == 1 && allMeleeTargets.Count >= 2)
			return true;
			
		if (OwnerRef.Size.x == 2 && allMeleeTargets.Count >= 3)
			return true;
		
		if (OwnerRef.Size.x == 3 && allMeleeTargets.Count >= 4)
			return true;
		
		return false;
	}
	
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		
		// Using the power only refreshes the stored state. It adds no effect of its own.
		UpdateSitutation();
		
		yield return null;
		
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}
