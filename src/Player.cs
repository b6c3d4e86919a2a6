/*
 * Holds a player's creatures and a first-in, first-out queue of input commands. CreateCommand adds
 * commands, and GetNextAvailableCommand takes them from the front and records them in History.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Player : MonoBehaviour {
    public List<Creature> CreaturesUnderMyCommand = new List<Creature>();
    public PlayerId Id;
    protected List<InputActions.InputCommand> CommandsWaiting = new List<InputActions.InputCommand>();
    private List<InputActions.InputCommand> History = new List<InputActions.InputCommand>();

    public bool HasCommandsWaiting() {
        return CommandsWaiting.Count > 0;
    }

    public void CreateCommand(InputActions.InputCommand command) {
        CommandsWaiting.Add(command);
    }

    /// <summary>
    /// Returns null, without touching History, when no command is waiting.
    /// </summary>
    public InputActions.InputCommand GetNextAvailableCommand() {
        if (CommandsWaiting.Count > 0) {
            var first = CommandsWaiting[0];
            CommandsWaiting.RemoveAt(0);
            History.Add(first);
            return first;
        }
        else {
            return null;
        }
    }

    public void AddCreatureToMyCommand(Creature c) {
        CreaturesUnderMyCommand.Add(c);
        // Ownership is two-way: the creature's PlayerOwnerRef is set here and cleared on removal.
        c.PlayerOwnerRef = this;
    }

    public void RemoveCreatureFromMyCommand(Creature c) {
        CreaturesUnderMyCommand.Remove(c);
        c.PlayerOwnerRef = null;
    }

    /// <summary>
    /// Linear search by reference; null, not -1, means the creature is not in this player's list.
    /// </summary>
    public int? GetIndexOfMyCreature(Creature c) {
        for (int i = 0; i < CreaturesUnderMyCommand.Count; i++) {
            if (c == CreaturesUnderMyCommand[i]) {
                return i;
            }
        }
        return null;
    }
}
