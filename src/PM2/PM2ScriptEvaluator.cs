/*
 * Extends the base script evaluator with game commands. A one-line script is split into
 * space-separated tokens; the upper-cased first token picks a branch, and the remaining tokens are
 * its arguments. Each branch either reads state into the return list as strings such as
 * "true"/"false" or numbers, or changes gameplay vars, the current conversation speaker's
 * character state, the player's inventory and loot, suspicion, quests or config flags. With
 * inVerifyOnly set, most branches only check that the named var, item, vignette or character
 * exists and log an error if not, leaving state unchanged. Speaker-bound commands act only when
 * the lower-cased context is "convo", and Evaluate returns false only when neither the base
 * evaluator nor any branch here recognises the command.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

using PM2.Vignette;
using PM2.Char;

namespace PM2
{
public class PM2ScriptEvaluator : K.KScriptEvaluator
{
	/// <summary>
	/// Character state used by the CHARVAR_* commands during verification instead of the live
	/// speaker; while it is null, those verifications log "Dummy CharState not set".
	/// </summary>
	public PM2CharacterState _DummyConvoCharState;
	
	/// <summary>
	/// Returns true when the script was handled (including an empty script) and false only for an
	/// unknown command; oReturnVals carries any string results.
	/// </summary>
	override public bool Evaluate(string inContext, string inScript, out K.KScriptEvaluator.CParamList oReturnVals, bool inVerifyOnly = false)
	{
		// Lower-casing lets every "convo" comparison below match regardless of how the caller
		// capitalises the context.
		inContext = inContext.ToLower();
		
		// The base evaluator gets the first chance; only scripts it does not handle fall through
		// to the commands below.
		if (base.Evaluate(inContext, inScript, out oReturnVals, inVerifyOnly))
			return true; // handled by base / KScriptEvaluator

		// A fresh list replaces whatever the base call produced, so results here start empty.
		oReturnVals = new K.KScriptEvaluator.CParamList();
		
		if (string.IsNullOrEmpty(inScript))
			return true;
		
		// Manually split to allow for QUOTED strings with spaces.
		string[] cmds = Regex.Split(inScript, @"(?<=^[^""]*(?:""[^""]*""[^""]*)*) (?=(?:[^""]*""[^""]*"")*[^""]*$)");
		
		if (cmds.Length == 0)
			return true;

		// Only the command name is upper-cased, so command names match in any case while arguments
		// keep their original case.
		string cmd = cmds[0].ToUpper();

		if (cmd == "QUIT")
		{
			PM2GameController.QuitToDesktop();
		}

		else if (cmd == "GV_LOGALL")
		{
			if (!inVerifyOnly)
				K.Log.Msg("Scripty[" + inContext + "] Logging Gameplay Vars: \n" + PM2SceneLogicMain.Get(true).GameplayVars().GetVarListStr());
		}
		
		else if (cmd == "GV_GET" || cmd == "GV_GETSWITCH")
		{
			// The token-count check guards every read of cmds[1] in this branch.
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] GameVar [" + cmds[1] + "] undefined");
				}
				else
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
					{
						K.Log.Error("Scripty[" + inContext + "]: Command (" + cmd + ") called on undefined GameplayVar (" + cmds[1] + ")");
						return true;
					}
					
					// The fourth token, when present, is the default passed to GetStr; the third
					// token is not read. For GV_GET x y z the default is z.
					oReturnVals.Add(PM2SceneLogicMain.Get(true).GameplayVars().GetStr(
						cmds[1], cmds.Length >= 4 ? cmds[3] : string.Empty));
				}
			}
		}

		else if (cmd == "GV_SET")
		{
			if (TestCmdsLength(inContext, cmds, 3))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] GameVar [" + cmds[1] + "] undefined");
				}
				else
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
					{
						K.Log.Error("Scripty[" + inContext + "]: Command (" + cmd + ") called on undefined GameplayVar (" + cmds[1] + ")");
						return true;
					}
					
					// The value token is passed through UnwrapDoubleQuotes, so a quoted value with
					// spaces can be stored.
					PM2SceneLogicMain.Get(true).GameplayVars().SetStr(cmds[1], K.Strings.UnwrapDoubleQuotes(cmds[2]));
				}
			}
		}

		else if (cmd == "GV_ADDNUM")
		{
			if (TestCmdsLength(inContext, cmds, 3))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] GameVar [" + cmds[1] + "] undefined");
				}
				else
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
					{
						K.Log.Error("Scripty[" + inContext + "]: Command (" + cmd + ") called on undefined GameplayVar (" + cmds[1] + ")");
						return true;
					}

					// On a parse failure the var is left untouched.
					float valToAdd = 0.0f;
					if (!float.TryParse(cmds[2], out valToAdd))
						K.Log.Error("Scripty[" + inContext + "]: Command needs a numeric value: " + inScript);
					else
					{
						// A var whose value GetFloat cannot read counts as 0. Example: var holds 2
						// and the script is GV_ADDNUM v 1.5, so 3.5 is stored.
						float existing = PM2SceneLogicMain.Get(true).GameplayVars().GetFloat(cmds[1], 0.0f);
						PM2SceneLogicMain.Get(true).GameplayVars().SetFloat(cmds[1], existing + valToAdd);
					}
				}
			}
		}

		else if (cmd == "GV_IFTRUE")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] GameVar [" + cmds[1] + "] undefined");
				}
				else
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
					{
						K.Log.Error("Scripty[" + inContext + "]: Command (" + cmd + ") called on undefined GameplayVar (" + cmds[1] + ")");
						return true;
					}
					
					bool val = PM2SceneLogicMain.Get(true).GameplayVars().GetBool(cmds[1], false);
					oReturnVals.Add(val ? "true" : "false");
				}
			}
		}

		else if (cmd == "GV_IFFALSE")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] GameVar [" + cmds[1] + "] undefined");
				}
				else
				{
					if (!PM2SceneLogicMain.Get(true).GameplayVars().HasKey(cmds[1]))
					{
						K.Log.Error("Scripty[" + inContext + "]: Command (" + cmd + ") called on undefined GameplayVar (" + cmds[1] + ")");
						return true;
					}
					
					bool val = PM2SceneLogicMain.Get(true).GameplayVars().GetBool(cmds[1], false);
					// Same lookup as GV_IFTRUE with the string inverted: a true var yields
					// "false".
					oReturnVals.Add(val ? "false" : "true");
				}
			}
		}
		
		else if (cmd == "CHARVAR_GET")
		{
			// A value is always added, so outside "convo", during verification, or with too few
			// tokens the caller still receives an empty string.
			string val = string.Empty;
			if (TestCmdsLength(inContext, cmds, 2) && inContext == "convo")
			{
				if (inVerifyOnly)
				{
					// Verification checks the configured field, not the live speaker, because no
					// conversation may be running.
					PM2CharacterState charState = _DummyConvoCharState;
					if (charState == null)
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Dummy CharState not set.");
					else
					if (!charState.HasCharvar(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Char Var undefined");
				}
				else
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					if (charState != null)
					{
						// Runtime reads go to whichever character is currently speaking in the
						// conversation manager.
						val = charState.GetCharVar(cmds[1]);
					}
					else
						K.Log.Error("PM2 Scripty: Current Convo speaker Char State not found! CMD: " + cmd);
				}
			}
			oReturnVals.Add(val);
		}

		else if (cmd == "CHARVAR_SET")
		{
			if (TestCmdsLength(inContext, cmds, 3) && inContext == "convo")
			{
				if (inVerifyOnly)
				{
					PM2CharacterState charState = _DummyConvoCharState;
					if (charState == null)
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Dummy CharState not set.");
					else
					if (!charState.HasCharvar(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Char Var undefined");
				}
				else
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					if (charState != null)
						charState.SetCharVar(cmds[1], K.Strings.UnwrapDoubleQuotes(cmds[2]));
					else
						K.Log.Error("PM2 Scripty: Current Convo speaker Char State not found! CMD: " + cmd);
				}
			}
		}

		else if (cmd == "CHARVAR_ADDNUM")
		{
			if (TestCmdsLength(inContext, cmds, 3) && inContext == "convo")
			{
				if (inVerifyOnly)
				{
					PM2CharacterState charState = _DummyConvoCharState;
					if (charState == null)
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Dummy CharState not set.");
					else
					if (!charState.HasCharvar(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Char Var undefined");
				}
				else
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					if (charState != null)
					{
						float valToAdd = 0.0f;
						// Both the increment and the stored charvar must parse as floats; the sum
						// is written back as text. Example: charvar "3" and amount 2 store "5".
						if (float.TryParse(cmds[2], out valToAdd))
						{
							float existing = 0.0f;
							if (float.TryParse(charState.GetCharVar(cmds[1]), out existing))
								charState.SetCharVar(cmds[1], (existing + valToAdd).ToString());
							else
								K.Log.Error("PM2 Scripty: Current Convo Speaker CharVar failed nuemrical TryParse, CMD: " + cmd);
						}
						else
							K.Log.Error("PM2 Scripty: Current Convo speaker has invalid numerical value for CMD: " + cmd);
					}
					else
						K.Log.Error("PM2 Scripty: Current Convo speaker Char State not found! CMD: " + cmd);
				}
			}
		}
		
		else if (cmd == "CHARVAR_LOGALL")
		{
			if (!inVerifyOnly)
			{
				PM2GameController.GetScenario().LibChars().LogCharVars();
			}
		}

		else if (cmd == "PLAYER_HAS_ITEM")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).ItemOfIDExists(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Item [" + cmds[1] + "] does not exist in catalog!");
				}
				else
				{
					GameObject player = PM2SceneLogicMain.GetPlayerGO();
					Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
					// Unity's bool conversion on the component treats a missing handler as false.
					if (invHandler)
					{
						bool val = invHandler.HasItemOfID(cmds[1]);
						oReturnVals.Add(val ? "true" : "false");
					}
					else
						K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Can't check, player doesn't have an Inventory Handler!");
				}
			}
		}

		else if (cmd == "PLAYER_REMOVE_ITEM")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).ItemOfIDExists(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Item [" + cmds[1] + "] does not exist in catalog!");
				}
				else
				{
					GameObject player = PM2SceneLogicMain.GetPlayerGO();
					Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
					if (invHandler)
					{
						// When the player lacks the item an error is logged and DestroyItem is
						// still called with the lookup result.
						Inventory.PM2InvItemBase item = invHandler.GetItemOfID(cmds[1]);
						if (item == null)
							K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Can't remove item, Player doesn't have it!");

						// Destroy regardless .. ensures its removed from inventory too.
						invHandler.DestroyItem(item);
					}
					else
						K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Can't check, player doesn't have an Inventory Handler!");
				}
			}
		}

		else if (cmd == "ITEM_SPAWN_TO_PLAYER" || cmd == "PLAYER_GIVE_ITEM")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly)
				{
					if (!PM2SceneLogicMain.Get(true).ItemOfIDExists(cmds[1]))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Item [" + cmds[1] + "] does not exist in catalog!");
				}
				else
				{
					// Verification only confirms the item ID is in the catalog; at runtime the
					// item is spawned straight to the player.
					PM2SceneLogicMain.Get(true).SpawnItemToPlayer(cmds[1], true);
				}
			}
		}
		
		else if (cmd == "PLAYER_GET_LOOT")
		{
			if (TestCmdsLength(inContext, cmds, 1))
			{
				if (inVerifyOnly == false)
				{
					GameObject player = PM2SceneLogicMain.GetPlayerGO();
					Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
					if (invHandler)
					{
						// Loot is returned as an integer string; nothing is added during
						// verification.
						oReturnVals.Add(invHandler._LootAmount.ToString());
					}
					else
						K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Player doesn't have an Inventory Handler!");
				}
			}
		}
		
		else if (cmd == "PLAYER_GIVE_LOOT")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (inVerifyOnly == false)
				{
					// Granting loot marks the session as cheated before anything else, even if the
					// amount later fails to parse.
					PM2SceneLogicMain.Get(true).HandlePlayerCheated();
					
					GameObject player = PM2SceneLogicMain.GetPlayerGO();
					Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
					if (invHandler)
					{
						// A non-numeric amount logs an error and adds nothing, as GV_ADDNUM does.
						int val;
						if (!int.TryParse(cmds[1], out val))
							K.Log.Error("Scripty[" + inContext + "]: Command needs a numeric value: " + inScript);
						else
							invHandler._LootAmount += val;
					}
					else
						K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Player doesn't have an Inventory Handler!");
				}
			}
		}
		
		else if (cmd == "ILLICIT_GET_PLAYER_SUSPICION")
		{
			if (!inVerifyOnly)
			{
				oReturnVals.Add(PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel().ToString());
			}
		}
		
		else if (cmd == "ILLICIT_GET_PLAYER_SUSPICION_HIGHEST")
		{
			if (!inVerifyOnly)
			{
				oReturnVals.Add(PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionHighestEver().ToString());
			}
		}
		
		else if (cmd == "ILLICIT_ADD_PLAYER_SUSPICION")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (!inVerifyOnly)
				{
					// int.Parse is used directly, so the amount token must be a plain integer.
					int addAmt = int.Parse(cmds[1]);
					PM2SceneLogicMain.GetIllicit().AddPlayerSuspicionLevel(addAmt);
				}
			}
		}
		
		else if (cmd == "ILLICIT_SET_PLAYER_SUSPICION")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				if (!inVerifyOnly)
				{
					int setAmt = int.Parse(cmds[1]);
					PM2SceneLogicMain.GetIllicit().SetPlayerSuspicionLevel(setAmt);
				}
			}
		}

		else if (cmd == "GET_MY_ATTITUDE_TO_PLAYER")
		{
			// The attitude is always returned, defaulting to "0" outside "convo", in verify mode,
			// or when no speaker state exists.
			int attitude = 0;
			if (TestCmdsLength(inContext, cmds, 1) &&
				inContext == "convo")
			{
				if (!inVerifyOnly)
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					if (charState != null)
						attitude = charState._AttitudeToPlayer;
					else
						K.Log.Error("PM2 Scripty: Convo Speaker doesn't have a current Char State! CMD: " + cmd);
				}
			}
			oReturnVals.Add(attitude.ToString());
		}

		else if (cmd == "ADD_MY_ATTITUDE_TO_PLAYER")
		{
			if (TestCmdsLength(inContext, cmds, 2) &&
				inContext == "convo")
			{
				if (!inVerifyOnly)
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					// The increment is added to the speaker's current attitude rather than
					// replacing it.
					if (charState != null)
						charState._AttitudeToPlayer += int.Parse(cmds[1]);
					else
						K.Log.Error("PM2 Scripty: Convo Speaker doesn't have current Char State! CMD: " + cmd);
				}
			}
		}

		else if (cmd == "ADD_NPC_DRUNKNESS")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				// In a conversation the amount is cmds[1] and the target is the speaker; elsewhere
				// the form is ADD_NPC_DRUNKNESS charID amount.
				if (inContext == "convo")
				{
					if (!inVerifyOnly)
					{
						PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
						if (charState != null)
							charState._DrunknessLevel += int.Parse(cmds[1]);
						else
							K.Log.Error("PM2 Scripty: Convo Speaker doesn't have current Char State! CMD: " + cmd);
					}
				}
				else if (TestCmdsLength(inContext, cmds, 3)) // Global
				{
					if (!inVerifyOnly)
					{
						string charID = cmds[1];
						PM2CharacterState charState = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID(charID);
						if (charState != null)
							charState._DrunknessLevel += int.Parse(cmds[2]);
						else
							K.Log.Error("PM2 Scripty: failed to find Char state! CMD: " + cmd);
					}
				}
			}
		}

		else if (cmd == "GET_NPC_DRUNKNESS")
		{
			// As with attitude, "0" is returned whenever the speaker's level cannot be read.
			int drunk = 0;
			if (TestCmdsLength(inContext, cmds, 1) &&
				inContext == "convo")
			{
				if (!inVerifyOnly)
				{
					PM2CharacterState charState = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerCharState();
					if (charState != null)
						drunk = charState._DrunknessLevel;
					else
						K.Log.Error("PM2 Scripty: Convo Speaker doesn't have current Char State! CMD: " + cmd);
				}
			}
			oReturnVals.Add(drunk.ToString());
		}

		else if (cmd == "BRIBE_COST_GET_CURRENT")
		{
			// Bribe commands do nothing outside a conversation, so they return no value there.
			if (!inVerifyOnly && inContext == "convo")
			{
				oReturnVals.Add(PM2SceneLogicMain.Get(true).GetCurrentBribeCost().ToString());
				K.Log.Msg("Current bribe cost: " + PM2SceneLogicMain.Get(true).GetCurrentBribeCost());
			}
		}

		else if (cmd == "BRIBE_COST_PLAYER_HAS_ENOUGH")
		{
			if (!inVerifyOnly && inContext == "convo")
			{
				// With no inventory handler the loot counts as 0, so the answer is "true" only if
				// the bribe cost is 0 or less.
				int invVal = 0;
				
				GameObject player = PM2SceneLogicMain.GetPlayerGO();
				Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
				if (invHandler)
				{
					invVal = invHandler._LootAmount;
				}
				else
					K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Player doesn't have an Inventory Handler!");
				
				// Example: loot 40 and bribe cost 50 give "false"; loot 50 gives "true".
				oReturnVals.Add(invVal >= PM2SceneLogicMain.Get(true).GetCurrentBribeCost() ? "true" : "false");
			}
		}

		else if (cmd == "BRIBE_COST_PLAYER_PAY")
		{
			if (!inVerifyOnly && inContext == "convo")
			{
				GameObject player = PM2SceneLogicMain.GetPlayerGO();
				Inventory.PM2InventoryHandler invHandler = player.GetComponent<Inventory.PM2InventoryHandler>();
				if (invHandler)
				{
					// The current bribe cost is subtracted from the player's loot here.
					invHandler._LootAmount -= PM2SceneLogicMain.Get(true).GetCurrentBribeCost();
				}
				else
					K.Log.Error("Scripty[" + inContext + "]: " + cmd + " Player doesn't have an Inventory Handler!");
			}
		}
		
		else if (cmd == "HANDLE_GUARD_CAUGHT_PLAYER" || cmd == "HANDLE_TUTORIAL_GUARD_CAUGHT_PLAYER")
		{
			if (inContext == "convo" &&
				!inVerifyOnly)
			{
				if (PM2SceneLogicMain.Get(true))
				{
					// The optional second token is passed as a body animation state, or null when
					// the script has only the command.
					string bodyAnimState = cmds.Length > 1 ? cmds[1] : null;
					PM2SceneLogicMain.Get(true).HandleGuardCaughtPlayer(bodyAnimState);
				}
				else
					K.Log.Error("PM2 Scripty: No PM2SceneLogicMain, can't handle guard caught player!");
			}
		}
		
		else if (cmd == "HANDLE_GUARD_BRIBED")
		{
			if (inContext == "convo" &&
				!inVerifyOnly)
			{
				// The bribed guard is taken from the current speaker's GameObject, so this only
				// works while someone is speaking.
				GameObject speakerGO = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerGO();
				if (speakerGO != null)
				{
					PM2SceneLogicMain.Get(true).HandleGuardBribed(speakerGO);
				}
				else
					K.Log.Error("Scripty [" + inContext + "][" + inScript + "] No Speaker GameObject!");
			}
		}
		
		else if (cmd == "HANDLE_PLAYER_CAUGHT_TRESPASSING")
		{
			if (!inVerifyOnly && inContext == "convo")
			{
				PM2SceneLogicMain.GetIllicit().HandlePlayerCaughtTrespassing();
			}
		}
		
		else if (cmd == "HANDLE_NPC_BRIBED_ILLICIT")
		{
			if (inContext == "convo" &&
				!inVerifyOnly)
			{
				GameObject speakerGO = PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentSpeakerGO();
				if (speakerGO != null)
				{
					PM2SceneLogicMain.Get(true).HandleNPCBribed(speakerGO);
				}
				else
					K.Log.Error("Scripty [" + inContext + "][" + inScript + "] No Speaker GameObject!");
			}
		}
		
		else if (cmd == "PLAYER_VIEWED_VIG")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				// The vignette ID is unwrapped from quotes so IDs containing spaces can be looked
				// up.
				string vigID = K.Strings.UnwrapDoubleQuotes(cmds[1]);
				if (inVerifyOnly)
				{
					if (!PM2GameController.GetScenario().LibVig().HasVignette(vigID))
						K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Vignette undefined.");
				}
				else
				{
					bool playerHasViewed = PM2SceneLogicMain.Get(true).HasPlayerViewedVignette(vigID);
					oReturnVals.Add(playerHasViewed ? "true" : "false");
				}
			}
		}

		else if (cmd == "PLAYER_MET")
		{
			if (TestCmdsLength(inContext, cmds, 2))
			{
				string charID = K.Strings.UnwrapDoubleQuotes(cmds[1]);
				// The character is looked up in both modes; an unknown ID logs an error and
				// returns "false" whether or not this is a verification.
				PM2CharacterState charState = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID(charID);
				if (charState == null)
				{
					K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] CharID undefined.");
					oReturnVals.Add("false");
				}
				else
				if (!inVerifyOnly)
				{
					// A known character returns its met flag only at runtime; verification of a
					// known ID adds no value.
					bool val = charState._HasMetPlayer;
					oReturnVals.Add(val ? "true" : "false");
				}
			}
		}

		else if (cmd == "PLAYER_SET_HAS_MET")
		{
			if (TestCmdsLength(inContext, cmds, 3))
			{
				string charID = K.Strings.UnwrapDoubleQuotes(cmds[1]);
				PM2CharacterState charState = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID(charID);
				if (charState == null)
				{
					K.Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] CharID undefined.");
				}
				else if (!inVerifyOnly)
				{
					bool val = false;
					// bool.TryParse is case-insensitive for "true"/"false" and leaves val false on
					// anything else, so unparseable input clears the met flag.
					bool.TryParse(cmds[2], out val);
					charState._HasMetPlayer = val;
				}
			}
		}
		
		// ================ DEBUGGING COMMANDS ================
		
		else if (cmd == "DB_NOCLIP")
		{
			if (!inVerifyOnly)
			{
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();
				
				GameObject player = PM2SceneLogicMain.GetPlayerGO();
				if (player)
				{
					K.KPlayerFPSController fpsCtrl = player.GetComponent<K.KPlayerFPSController>();
					if (fpsCtrl)
					{
						fpsCtrl._IsNoclipping = !fpsCtrl._IsNoclipping;
					}
				}
			}
		}

		else if (cmd == "DB_MET_ALL" ||
				 cmd == "DB_METALL")
		{
			if (!inVerifyOnly)
			{
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();

				// Native
				foreach (PM2CharacterState cs in PM2GameController.GetScenarioData()._CharacterStates)
				{
					// Both the native flag and any "HasMetPlayer" charvar are set, so scripts
					// reading either one see the character as met.
					cs._HasMetPlayer = true;
					if (cs.HasCharvar("HasMetPlayer"))
						cs.SetCharVar("HasMetPlayer", "true");
				}
			}
		}

		else if (cmd == "DB_VIEWED_ALL_VIGS" ||
				 cmd == "DB_VIEWEDALLVIGS" ||
				 cmd == "DB_ALLVIGS")
		{
			if (!inVerifyOnly)
			{
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();
				
				// Native
				foreach (KeyValuePair<string, CVignetteState> vigState in PM2GameController.GetScenarioData()._VignetteStates)
				{
					// Marks every vignette in the scenario data as viewed, which is what
					// PLAYER_VIEWED_VIG reports.
					vigState.Value._HasBeenViewed = true;
				}
			}
		}
		
		else if (cmd == "DB_QUEST_JUMP" ||
				 cmd == "DB_QJUMP")
		{
			if (!inVerifyOnly)
			{
				// The cheat flag is raised before the token count is checked, so a malformed jump
				// still counts as cheating.
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();
				
				if (TestCmdsLength(inContext, cmds, 3))
				{
					Quest.PM2QuestSystem qsys = PM2SceneLogicMain.Get(true).GetQuestManager();
					string questID = K.Strings.UnwrapDoubleQuotes(cmds[1]);
					int stageNum = -1;
					// A numeric stage token jumps by stage number; any other token is passed as a
					// stage name.
					if (int.TryParse(cmds[2], out stageNum))
					{
						qsys.SetQuestStageNum(questID, stageNum, true);
					}
					else
					{
						qsys.SetQuestStage(questID, cmds[2], true);
					}
				}
			}
		}

		// Have to be implemented like this even though database lookup
		// will also recognize it ..
		// That's because database lookup will execute this if the tag NOT used:
		// Ex: "IfTrue" leave="GV_IFTRUE DEBUG.HUDShowFPS" invert="true" />
		else if (cmd == "DB_FPS")
		{
			// There is no inVerifyOnly check here or in DB_HUD, so these toggles also run during
			// verification.
			K.Globals.sCfg.ToggleBool("DEBUG.HUDShowFPS", false);
		}
		
		else if (cmd == "DB_HUD")
		{
			K.Globals.sCfg.ToggleBool("GAME.ShowHud", true);
		}
		
		else if (cmd == "DB_DOORS")
		{
			if (!inVerifyOnly)
			{
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();
				// After the toggle the new setting is read back and logged so the current cheat
				// state is visible.
				K.Globals.sCfg.ToggleBool("CHEATS.AutoUnlockDoor", false);
				K.Log.Msg("CHEATS.AutoUnlockDoor: " + K.Globals.sCfg.GetBool("CHEATS.AutoUnlockDoor", false));
			}
		}
		
		else if (cmd == "DB_CHASE")
		{
			if (!inVerifyOnly)
			{
				PM2SceneLogicMain.Get(true).HandlePlayerCheated();
				// Same pattern as DB_DOORS: flag the cheat, toggle the setting, then log its new
				// value.
				K.Globals.sCfg.ToggleBool("CHEATS.DontChaseMeBro", false);
				K.Log.Msg("CHEATS.DontChaseMeBro: " + K.Globals.sCfg.GetBool("CHEATS.DontChaseMeBro", false));
			}
		}
		
		// ================ DEBUGGING COMMANDS ================
		
		else
		{
			// Unrecognised commands return false so the caller knows neither evaluator handled the
			// script.
			return false; // couldn't interpret.
		}

		return true; // Custom Commands handled and interpreted.
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
}
