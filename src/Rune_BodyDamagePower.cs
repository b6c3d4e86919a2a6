/*
 * Strengthens body damage once loading has finished, using the LoadingCompleted event subscribed
 * in Initialize. UseRoutine only keeps the power in ActiveEvents for one frame.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// After loading, adds BonusDamage to every GeneralAttack damage of creatures under non dungeon
/// master players.
/// </summary>
public class Rune_BodyDamagePower : BasePower
{
    public int BonusDamage = 1;

    public override string GetTooltipDescription(string baseText) => string.Format(baseText, BonusDamage);

    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.LoadingCompleted, LoadingCompleted, this);
    }

    private void LoadingCompleted(EventArguments eventArgs)
    {
        // Every player except ComputerDungeonMaster is visited, and then each creature under that
        // player's command.
        for (int k = 0; k < SingletonMonoBehaviour<Game>.Instance.Players.Length; k++)
        {
            if (SingletonMonoBehaviour<Game>.Instance.Players[k].Id != PlayerId.ComputerDungeonMaster)
            {
                // we browse creatures under this player
                for (int j = 0; j < SingletonMonoBehaviour<Game>.Instance.Players[k].CreaturesUnderMyCommand.Count; j++)
                {
                    Creature target = SingletonMonoBehaviour<Game>.Instance.Players[k].CreaturesUnderMyCommand[j];

                    HeroAttributes attrib = target.GetComponentInChildren<HeroAttributes>();
                    for (int i = 0; i < target.Powers.Count; ++i)
                    {
                        // Only Damage components with Id Body are raised, on both bounds. With
                        // BonusDamage 1, 1–3 becomes 2–4. Each LoadingCompleted event adds the
                        // bonus again.
                        Damage oldDamage = target.Powers[i].PowerPrefabInstance.GetComponent<Damage>();
                        if (oldDamage != null && oldDamage.Id == DamageId.Body)
                        {
                            oldDamage.MinAmount += BonusDamage;
                            oldDamage.MaxAmount += BonusDamage;
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Using the power has no effect here beyond a one-frame entry in ActiveEvents.
    /// </summary>
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

}
