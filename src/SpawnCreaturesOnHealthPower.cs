/*
 * Spawns a set list of creatures around the owner, one after another, the first time its health
 * drops to a share of its maximum starting health. The handler unsubscribes itself when it fires,
 * so the spawn happens at most once.
 */
using System.Collections;
using UnityEngine;

public class SpawnCreaturesOnHealthPower : BasePower
{
	[Header("Enemy spawn below threshold")]
	[Range(0f, 1f)]
	public float HealthThreshold = 0.5f;

	public GameObject[] CreaturesToSpawn;

	public override string GetTooltipDescription(string baseText)
	{
		return baseText;
	}

	public override void Initialize()
	{
		OwnerRef.GetComponent<Health>().OnHealthReduced += CheckHealth;
	}

	private void CheckHealth(HealthChangedEventArgs args)
	{
		// The threshold is rounded down, so 25 maximum health at 0.5 gives 12, and the spawn
		// starts once health is 12 or less.
		int num = Mathf.FloorToInt((float)OwnerRef.GetComponentInChildren<CreatureClothes>().MaxStartingHealth * HealthThreshold);
		Health component = OwnerRef.GetComponent<Health>();
		if (num >= component.Amount)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
			StartCoroutine(PlaySpellCastAnimationIfAny(OwnerRef));
			component.OnHealthReduced -= CheckHealth;
			StartCoroutine(SpawnCreatures());
		}
	}

	private IEnumerator SpawnCreatures()
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
		// The power stays in ActiveEvents for the whole timed sequence: three creatures take 0.6 +
		// 3 × 0.8 + 0.6 = 3.6 seconds.
		yield return new WaitForSeconds(0.6f);
		for (int i = 0; i < CreaturesToSpawn.Length; i++)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup2);
			SpawnEnemiesPower.SpawnCreatureAroundMe(this, CreaturesToSpawn[i]);
			yield return new WaitForSeconds(0.8f);
		}
		yield return new WaitForSeconds(0.6f);
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
}
