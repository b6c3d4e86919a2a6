/*
 * Each frame, when the turn system accepts player input, this takes the next queued command from
 * the active creature's owning player and dispatches it by Id to movement, turn control, power
 * use, power grants or interaction. The nested command classes and CursorPosition each write a
 * flat byte layout, starting with a player byte, through BitConverter in ToBytes, and read it back
 * in the same order in their byte[] constructors. ToPacketId ties each command type to its match
 * packet id, so both ends must agree on layout and packet id.
 */
using Assets.SimpleLocalization.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputActions : SingletonMonoBehaviour<InputActions>
{
	/// <summary>
	/// Stored as a byte. Each InputCommand subclass reports one of these values through Id, and
	/// Update switches on it.
	/// </summary>
	public enum InputCommandId : byte
	{
		None = 0,
		Move = 1,
		UsePower = 2,
		EndTurn = 3,
		ChangeActiveCharacter = 4,
		Interact = 5,
		OpenSkullFate = 6,
		AddNewPower = 7,
	}
	/// <summary>
	/// Selects which list UsePower_InputCommand.PowerIndex points into: the active creature's own
	/// Powers or the shared Game.PartyCards.
	/// </summary>
	public enum InputPowerGroupId : byte
	{
		CreaturePower,
		PartyCards,
	}

	private void Update()
	{
		// Commands stay queued on the player while input is unavailable, because nothing is pulled
		// from the queue before this check passes.
		if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.IsAvaiableForPlayerInput() == false)
		{
			return;
		}

		Player player = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef;
		Creature creature = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter;
		// A creature with no owning player has no command queue, so nothing is dispatched for it.
		if (player == null)
		{
			return;
		}

		// At most one command is consumed per frame.
		InputCommand command = player.GetNextAvailableCommand();
		if (command == null)
		{
			return;
		}

		switch (command.Id)
		{
			case InputCommandId.Move:
				{
					// The cast relies on each subclass's Id matching its own type. A mismatch
					// would throw InvalidCastException here.
					Move_InputCommand moveCommand = (Move_InputCommand)command;
					MovePowerArgs moveArgs = new MovePowerArgs();
					moveArgs.TargetPoint = moveCommand.GridPosition;
					moveArgs.IsPlayerAction = true;
					creature.GetComponent<GridMovement>().Move(moveArgs);
					break;
				}
			case InputCommandId.ChangeActiveCharacter:
				{
					ChangeActiveCharacter_InputCommand changeCommand = (ChangeActiveCharacter_InputCommand)command;
					// An empty tile at the requested position leaves the active character
					// unchanged.
					Creature target = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(changeCommand.GridPosition, false);
					if (target != null)
					{
						SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActivateActiveTurnCharacter(target, 0f);
					}
					break;
				}
			case InputCommandId.EndTurn:
				{
					// The turn is ended only by zeroing the creature's primary actions. The turn
					// system is not called here.
					creature.PrimaryActions.SetToZero();
					break;
				}
			case InputCommandId.OpenSkullFate:
				{
					SingletonMonoBehaviour<SkullOfFate>.Instance.OpenSkull();
					break;
				}
			case InputCommandId.UsePower:
				{
					UsePower_InputCommand powerCommand = (UsePower_InputCommand)command;
					List<PowerSlot> creaturePowers = creature.GetComponent<Creature>().Powers;
					List<PowerSlot> partyCards = SingletonMonoBehaviour<Game>.Instance.PartyCards;
					PowerSlot slot = null;
					// PowerIndex is a byte, so it cannot be negative and only the upper bound is
					// checked. An out-of-range index or an empty slot drops the command without
					// feedback.
					if (powerCommand.Group == InputPowerGroupId.CreaturePower)
					{
						if (creaturePowers != null && powerCommand.PowerIndex < creaturePowers.Count)
						{
							slot = creaturePowers[powerCommand.PowerIndex];
						}
					}
					else if (powerCommand.Group == InputPowerGroupId.PartyCards)
					{
						if (partyCards != null && powerCommand.PowerIndex < partyCards.Count)
						{
							slot = partyCards[powerCommand.PowerIndex];
						}
					}
					if (slot == null || slot.PowerPrefabInstance == null)
					{
						break;
					}

					UsePowerArgs useArgs = new UsePowerArgs();
					useArgs.TargetPosition = powerCommand.TargetSquare;
					useArgs.IsPlayerAction = true;
					useArgs.UseFromPosition = powerCommand.UseFromPosition;
					// The target list is copied into a new list, so the power never holds the
					// command's own list.
					useArgs.NTargets = new List<Vector2Int>(powerCommand.NTargetSquares);
					useArgs.TeamDuringDamageEvent = creature.GetComponent<Creature>().Team;
					useArgs.Caster = creature.AsMapObject;
					useArgs.Direction = powerCommand.Direction;

					List<FunctionResultId> results = new List<FunctionResultId>();
					// VerifyCaRun reports problems by adding FunctionResultId entries, and an
					// empty list means the power may be used.
					slot.PowerPrefabInstance.VerifyCaRun(useArgs, results);
					if (results.Count == 0)
					{
						slot.PowerPrefabInstance.Use(useArgs);
						break;
					}

					SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
					creature.GetComponent<CreatureAnimations>().PlayErrorShake();

					// NoSight takes precedence over CanNotMoveThere. Any other failure still plays
					// the error sound and shake but shows no speech message.
					string message = string.Empty;
					if (results.Contains(FunctionResultId.NoSight))
					{
						message = LocalizationManager.Localize("CharacterSpeech.NoSight");
					}
					else if (results.Contains(FunctionResultId.CanNotMoveThere))
					{
						message = LocalizationManager.Localize("CharacterSpeech.CanNotMoveThere");
					}
					if (message != string.Empty)
					{
						MessageData messageData = new MessageData(message, creature.transform);
						SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(messageData);
					}
					break;
				}
			case InputCommandId.AddNewPower:
				{
					AddNewPower_InputCommand addCommand = (AddNewPower_InputCommand)command;
					// A non-Nill CopiedFromCreature means the power comes from that character
					// prefab's cards. Otherwise PowerId is looked up as a rune.
					if (addCommand.CopiedFromCreature != AssetId.Nill)
					{
						GameObject power = null;
						GameObject character = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(addCommand.CopiedFromCreature);
						CreatureClothes clothes = character.GetComponent<CreatureClothes>();
						// The loops keep scanning after a match, so the last match wins. Because
						// starting powers are scanned second, a starting power with the same id
						// overrides a hero card.
						for (int h = 0; h < clothes.HeroCards.Length; h++)
						{
							if (clothes.HeroCards[h].GetComponent<GlobalAssetId>().Id == addCommand.PowerId)
							{
								power = clothes.HeroCards[h];
							}
						}
						for (int s = 0; s < clothes.StartingPowers.Length; s++)
						{
							if (clothes.StartingPowers[s].GetComponent<GlobalAssetId>().Id == addCommand.PowerId)
							{
								power = clothes.StartingPowers[s];
							}
						}
						if (power != null)
						{
							creature.AddNewPower(power);
						}
					}
					else
					{
						GameObject rune = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindRune(addCommand.PowerId);
						if (rune != null)
						{
							creature.AddNewPower(rune);
						}
					}
					break;
				}
			case InputCommandId.Interact:
				{
					Interact_InputCommand interactCommand = (Interact_InputCommand)command;
					InteractArgs interactArgs = new InteractArgs();
					interactArgs.TargetPoint = interactCommand.TargetSquare;
					interactArgs.UseFromPosition = interactCommand.UseFromPosition;
					interactArgs.IsPlayerAction = true;
					creature.GetComponent<Interact>().Perform(interactArgs);
					break;
				}
		}
	}

	/// <summary>
	/// Network form of a player's cursor. The layout is the player byte, a one-byte has-value flag,
	/// then x and y as 4-byte ints only when the flag is set. That gives 10 bytes with a position
	/// and 2 without.
	/// </summary>
	public class CursorPosition
	{
		public byte PlayerId;
		public Vector2Int? CursorGridPosition;
		public SteamMatchPacketId PacketId { get { return SteamMatchPacketId.CursorGridPosition; } }
		public CursorPosition() { }
		public CursorPosition(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			// The flag must be read before the coordinates because it decides whether 8 more bytes
			// follow.
			bool hasValue_CursorGridPosition = BitConverter.ToBoolean(bytes, i); i++;
			if (hasValue_CursorGridPosition)
			{
				var x = BitConverter.ToInt32(bytes, i); i += 4;
				var y = BitConverter.ToInt32(bytes, i); i += 4;
				CursorGridPosition = new Vector2Int(x, y);
			}
		}
		public void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.AddRange(BitConverter.GetBytes(CursorGridPosition.HasValue));
			if (CursorGridPosition.HasValue)
			{
				bytes.AddRange(BitConverter.GetBytes(CursorGridPosition.Value.x));
				bytes.AddRange(BitConverter.GetBytes(CursorGridPosition.Value.y));
			}
		}
	}

	/// <summary>
	/// Base for queued player commands. Id selects the branch in Update, and ToBytes and ToPacketId
	/// give the network form.
	/// </summary>
	public abstract class InputCommand
	{
		public abstract InputCommandId Id { get; }
		public abstract void ToBytes(List<byte> bytes);
		public abstract SteamMatchPacketId ToPacketId();
	}

	/// <summary>
	/// The layout is the player byte followed by x and y as 4-byte ints, 9 bytes in all.
	/// </summary>
	public class Move_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.Move; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_Move;
		}

		public byte PlayerId;
		public Vector2Int GridPosition;

		public Move_InputCommand() { }
		public Move_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			GridPosition.x = BitConverter.ToInt32(bytes, i); i += 4;
			GridPosition.y = BitConverter.ToInt32(bytes, i); i += 4;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.AddRange(BitConverter.GetBytes(GridPosition.x));
			bytes.AddRange(BitConverter.GetBytes(GridPosition.y));
		}
	}
	/// <summary>
	/// This uses the same 9-byte layout as Move_InputCommand, and GridPosition names the tile of
	/// the creature to activate.
	/// </summary>
	public class ChangeActiveCharacter_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.ChangeActiveCharacter; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_ChangeActiveCharacter;
		}

		public byte PlayerId;
		public Vector2Int GridPosition;

		public ChangeActiveCharacter_InputCommand() { }
		public ChangeActiveCharacter_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			GridPosition.x = BitConverter.ToInt32(bytes, i); i += 4;
			GridPosition.y = BitConverter.ToInt32(bytes, i); i += 4;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.AddRange(BitConverter.GetBytes(GridPosition.x));
			bytes.AddRange(BitConverter.GetBytes(GridPosition.y));
		}
	}
	/// <summary>
	/// The payload is only the player byte.
	/// </summary>
	public class EndTurn_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.EndTurn; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_EndTurn;
		}

		public byte PlayerId;

		public EndTurn_InputCommand() { }
		public EndTurn_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
		}
	}
	/// <summary>
	/// The payload is only the player byte.
	/// </summary>
	public class OpenSkullFate_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.OpenSkullFate; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_SkullFate;
		}

		public byte PlayerId;

		public OpenSkullFate_InputCommand() { }
		public OpenSkullFate_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
		}
	}
	/// <summary>
	/// The layout is player, group and index bytes, then a flag plus optional 8-byte
	/// UseFromPosition, a flag plus optional 8-byte Direction, 8 bytes of TargetSquare, a 4-byte
	/// count and 8 bytes per extra target. With neither optional present and two extra targets,
	/// that is 3+1+1+8+4+16 = 33 bytes.
	/// </summary>
	public class UsePower_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.UsePower; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_UsePower;
		}

		public byte PlayerId;

		public InputPowerGroupId Group;
		public byte PowerIndex;
		public Vector2Int? UseFromPosition;
		public Vector2Int? Direction;
		public Vector2Int TargetSquare;
		public List<Vector2Int> NTargetSquares = new List<Vector2Int>();

		public UsePower_InputCommand() { }
		public UsePower_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			Group = (InputPowerGroupId)bytes[i]; i++;
			PowerIndex = bytes[i]; i++;
			bool hasValue_UseFromPosition = BitConverter.ToBoolean(bytes, i); i++;
			if (hasValue_UseFromPosition)
			{
				var useFromX = BitConverter.ToInt32(bytes, i); i += 4;
				var useFromY = BitConverter.ToInt32(bytes, i); i += 4;
				UseFromPosition = new Vector2Int(useFromX, useFromY);
			}
			bool hasValue_Direction = BitConverter.ToBoolean(bytes, i); i++;
			if (hasValue_Direction)
			{
				var dirX = BitConverter.ToInt32(bytes, i); i += 4;
				var dirY = BitConverter.ToInt32(bytes, i); i += 4;
				Direction = new Vector2Int(dirX, dirY);
			}
			TargetSquare.x = BitConverter.ToInt32(bytes, i); i += 4;
			TargetSquare.y = BitConverter.ToInt32(bytes, i); i += 4;
			var count = BitConverter.ToInt32(bytes, i); i += 4;
			// The count is checked against the bytes left before any are read. With 16 bytes
			// remaining, at most 2 targets are accepted, and a negative or larger count throws
			// instead of reading past the array.
			if (count < 0 || count > (bytes.Length - i) / 8)
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), "Target square count does not match the packet length.");
			}
			for (int c = 0; c < count; c++)
			{
				var x = BitConverter.ToInt32(bytes, i); i += 4;
				var y = BitConverter.ToInt32(bytes, i); i += 4;
				NTargetSquares.Add(new Vector2Int(x, y));
			}
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.Add((byte)Group);
			bytes.Add(PowerIndex);

			bytes.AddRange(BitConverter.GetBytes(UseFromPosition.HasValue));
			if (UseFromPosition.HasValue)
			{
				bytes.AddRange(BitConverter.GetBytes(UseFromPosition.Value.x));
				bytes.AddRange(BitConverter.GetBytes(UseFromPosition.Value.y));
			}

			bytes.AddRange(BitConverter.GetBytes(Direction.HasValue));
			if (Direction.HasValue)
			{
				bytes.AddRange(BitConverter.GetBytes(Direction.Value.x));
				bytes.AddRange(BitConverter.GetBytes(Direction.Value.y));
			}

			bytes.AddRange(BitConverter.GetBytes(TargetSquare.x));
			bytes.AddRange(BitConverter.GetBytes(TargetSquare.y));
			// The count is written before the squares so the reader can validate it and know how
			// many 8-byte pairs follow.
			bytes.AddRange(BitConverter.GetBytes(NTargetSquares.Count));
			for (int c = 0; c < NTargetSquares.Count; c++)
			{
				bytes.AddRange(BitConverter.GetBytes(NTargetSquares[c].x));
				bytes.AddRange(BitConverter.GetBytes(NTargetSquares[c].y));
			}
		}
	}
	/// <summary>
	/// The layout is the player byte, then each AssetId as an 8-byte long, 17 bytes in all.
	/// CopiedFromCreature set to Nill selects the rune path in Update.
	/// </summary>
	public class AddNewPower_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.AddNewPower; } }

		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_AddNewPower;
		}

		public byte PlayerId;

		public AssetId PowerId;
		public AssetId CopiedFromCreature;

		public AddNewPower_InputCommand() { }
		public AddNewPower_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			PowerId = new AssetId(BitConverter.ToInt64(bytes, i)); i += 8;
			CopiedFromCreature = new AssetId(BitConverter.ToInt64(bytes, i)); i += 8;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.AddRange(BitConverter.GetBytes(PowerId.Id));
			bytes.AddRange(BitConverter.GetBytes(CopiedFromCreature.Id));
		}
	}
	/// <summary>
	/// The layout is the player byte, then TargetSquare and UseFromPosition as 4-byte int pairs, 17
	/// bytes in all. Both positions are always present.
	/// </summary>
	public class Interact_InputCommand : InputCommand
	{
		public override InputCommandId Id { get { return InputCommandId.Interact; } }
		public override SteamMatchPacketId ToPacketId()
		{
			return SteamMatchPacketId.InputCommand_Interact;
		}

		public byte PlayerId;
		public Vector2Int TargetSquare;
		public Vector2Int UseFromPosition;

		public Interact_InputCommand() { }
		public Interact_InputCommand(byte[] bytes)
		{
			int i = 0;
			PlayerId = bytes[i]; i++;
			TargetSquare.x = BitConverter.ToInt32(bytes, i); i += 4;
			TargetSquare.y = BitConverter.ToInt32(bytes, i); i += 4;
			UseFromPosition.x = BitConverter.ToInt32(bytes, i); i += 4;
			UseFromPosition.y = BitConverter.ToInt32(bytes, i); i += 4;
		}
		public override void ToBytes(List<byte> bytes)
		{
			bytes.Add(PlayerId);
			bytes.AddRange(BitConverter.GetBytes(TargetSquare.x));
			bytes.AddRange(BitConverter.GetBytes(TargetSquare.y));
			bytes.AddRange(BitConverter.GetBytes(UseFromPosition.x));
			bytes.AddRange(BitConverter.GetBytes(UseFromPosition.y));
		}
	}
}
