/*
 * Rolls a dice on each weapon attack against the owner and, on success, marks the attack as
 * shielded, tags the owner as blocked and animates a defend visual. The three owner events run in
 * order: begin rolls and shows the visual, retract shrinks it, and completed hides it. Retract and
 * completed act on the visual whether or not the roll succeeded.
 */
using DG.Tweening;
using UnityEngine;

public class ShieldPower : BasePower
{
	public GameObject DefendVisual;

	public int TriggerEveryXRolls = 1;

	private RandomDiceRollerTrueOrFalse Dice;

	public override void Initialize()
	{
		Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
		OwnerRef.OnWeaponBegin_IAmDefender += OnWeaponHit;
		OwnerRef.OnWeaponHitCompleted_IAmDefender += OnWeaponHitCompleted;
		OwnerRef.OnWeaponHitRetract_IAmDefender += OnWeaponHitRetract;
	}

	/// <summary>
	/// Unsubscribes the same three handlers added in Initialize when the component is disabled.
	/// </summary>
	private void OnDisable()
	{
		OwnerRef.OnWeaponBegin_IAmDefender -= OnWeaponHit;
		OwnerRef.OnWeaponHitCompleted_IAmDefender -= OnWeaponHitCompleted;
		OwnerRef.OnWeaponHitRetract_IAmDefender -= OnWeaponHitRetract;
	}

	private void OnWeaponHit(WeaponAttackArgs args)
	{
		if (Dice.Roll())
		{
			SingletonMonoBehaviour<Game>.Instance.PlayTextEffect(OwnerRef.transform.position, "SHIELD BLOCK!");
			args.AttackModifiers.Add(PowerModifierId.Shield);
			args.AddDefenderModifier(OwnerRef.GetComponent<Creature>(), PowerModifierId.Blocked);
			DefendVisual.SetActive(value: true);
			// The visual starts at 0.8 scale and grows to full size over the attack's animation
			// time.
			DefendVisual.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			DefendVisual.transform.DOScale(Vector3.one, args.AnimationTimeLength).SetEase(Ease.OutBack);
		}
	}

	private void OnWeaponHitRetract(WeaponAttackArgs args)
	{
		DefendVisual.transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), args.AnimationTimeLength).SetEase(Ease.InBack);
	}

	private void OnWeaponHitCompleted(WeaponAttackArgs args)
	{
		DefendVisual.SetActive(value: false);
	}
}
