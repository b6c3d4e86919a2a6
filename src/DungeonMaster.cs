/*
 * Drives turns for the computer dungeon master each frame, counting frames with no active or
 * waiting turn-system events. When the active character belongs to this player during play, it
 * shows the monsters' turn banner and waits for the fade to end plus 0.2 s and for three quiet
 * frames. It then tells that character's CreatureAI to play if input is awaited. Otherwise it
 * hides the banner once it is not fading, and with the banner hidden it also plays creatures that
 * have no owning player.
 */
using Assets.SimpleLocalization.Scripts;
using UnityEngine;

public class DungeonMaster : Player
{
    private int FramesWithoutEvenBlockers;
    private int FrameCounter;
    private float LastTimeInMonstersIconFading = 0;
    private const float TimeToWaitAfterMonsterIconFade = 0.2f;
    
    void Update()
    {
        // Any active or waiting event resets the count, so the AI only acts after three
        // consecutive frames with none.
        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0
            || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Count > 0)
        {
            FramesWithoutEvenBlockers = 0;
        }
        else
        {
            FramesWithoutEvenBlockers++;
        }

        bool isMyTurn = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter != null
                        && SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef == this;

        bool gameNoWon = SingletonMonoBehaviour<Game>.Instance.State == Game.GameStateId.Playing;
        if (isMyTurn && gameNoWon)
        {
            //invisible?
            if (SingletonMonoBehaviour<UIGame>.Instance.UITurnMonsters.activeInHierarchy == false)
            {
                SingletonMonoBehaviour<UIGame>.Instance.ShowMonstersTurn();
            }else if (SingletonMonoBehaviour<UIGame>.Instance.UITurnMonsters.GetComponent<UIScreenFader>().IsFadingInOrOut)
            {
                // Updated every frame while the banner fades, so the 0.2 s wait counts from the
                // end of the fade.
                LastTimeInMonstersIconFading = Time.time;
            }
            else
            {
                if (Time.time - LastTimeInMonstersIconFading >= TimeToWaitAfterMonsterIconFade)
                {
                    if (FramesWithoutEvenBlockers >= 3)
                    {
                        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.IsWaitingInputForActiveCharacter)
                        {
                            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<CreatureAI>().Play();
                        }
                    }
                }
            }
        }
        else
        {
            if (SingletonMonoBehaviour<UIGame>.Instance.UITurnMonsters.activeInHierarchy)
            {
                if (SingletonMonoBehaviour<UIGame>.Instance.UITurnMonsters.GetComponent<UIScreenFader>().IsFadingInOrOut == false)
                {
                    SingletonMonoBehaviour<UIGame>.Instance.HideMonstersTurn();
                }
            }
            else
            {
                //monster turn, set their own turns
                if ((SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter != null
                     && SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef == null)
                    && gameNoWon)
                {
                    if (FramesWithoutEvenBlockers >= 3)
                    {
                        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.IsWaitingInputForActiveCharacter)
                        {
                            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<CreatureAI>().Play();
                        }
                    }
                }
            }
        }
        
        FrameCounter++;
    }
}
