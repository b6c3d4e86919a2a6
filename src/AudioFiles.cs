/*
 * Holds clip arrays for sound effects, assigned in the Inspector and reached through the singleton
 * instance. Each effect is an array so several variants can be stored. AudioManager's array
 * overloads of PlaySfx pick one clip at random and play nothing for a null or empty array.
 */
using UnityEngine;

public class AudioFiles : SingletonMonoBehaviour<AudioFiles>
{
    /// <summary>
    /// The class has no logic of its own. An entry left empty in the Inspector gives callers that
    /// pass it to PlaySfx silence rather than an error.
    /// </summary>
    public AudioClip[] UIMagicClick;
    public AudioClip[] UISelectorMoveClip;
    public AudioClip[] UISelectAcceptClip;
    public AudioClip[] UIErrorClip;
    public AudioClip[] MiniatureMovementSfx;
    public AudioClip[] MiniatureAttackSfx;
    public AudioClip[] MiniatureDestroyedSfx;
    public AudioClip[] Discovery;
    public AudioClip[] HealSingle;
    public AudioClip[] HealParty;
    public AudioClip[] Gold;
    public AudioClip[] GainCard;
    public AudioClip[] LoseCard;
    public AudioClip[] DrawCard;
    public AudioClip[] GenericContinue;
    public AudioClip[] ReceiveGroupDamage;
    public AudioClip[] ReceiveSingleDamage;
    public AudioClip[] Revive;
    public AudioClip[] WinBattle;
    public AudioClip[] LevelUp;
    public AudioClip[] EnterBattle;
    public AudioClip[] BattleDefeat;
    public AudioClip[] HeroSelected;
    public AudioClip[] ThievesGuildUpgrade;
    public AudioClip[] BattleRoundCompleted;
    public AudioClip[] HeroExit;
    public AudioClip[] HeroDeath;
    public AudioClip[] MonsterDeath;
    public AudioClip[] AcquireRune;
    public AudioClip[] AcquirePartyCard;
    public AudioClip[] AcquireEquipment;
    public AudioClip[] Bless;
    public AudioClip[] Curse;
    public AudioClip[] DiceRoll;
    public AudioClip[] GainDiceRoll;
    public AudioClip[] UnlockHero;
    public AudioClip[] PickupCrystals;
    public AudioClip[] DoorJammed;
    public AudioClip[] Victory;
    public AudioClip[] Defeat;
    public AudioClip[] CoinHitCoin;
    public AudioClip[] CoinHitPouch;
    public AudioClip[] OpenPouch;
    public AudioClip[] CoinDropped;
    public AudioClip[] DungeonMasterClicked;
}
