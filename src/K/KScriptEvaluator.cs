/*
 * Interprets one-line game command scripts. Evaluate splits a script into space-separated tokens,
 * keeping double-quoted text together, and matches the first token case-insensitively against a
 * fixed set of commands. It then runs the command against the config store, scene doors, spawners
 * and the quest manager, or in verify mode only checks that the referenced things exist and logs
 * errors. Query commands put their answers as strings in the output list, while the return value
 * only says whether the command was recognized. TestCmdsLength guards each command's token count,
 * and the static CompareGameVars compares two script values, picking int, float, bool or string
 * comparison.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using PM2;
using PM2.Interactable;

namespace K
{
    /// <summary>
    /// Evaluator and interpreter for game command scripts (eg. in dialogue, Quests, Actions).
    /// Allows for some simple programming constructs to be used.
    /// </summary>
    public class KScriptEvaluator : MonoBehaviour
	{
        #region Internal tpye definitions

		/// <summary>
		/// List of parameters returned by a Scripty evaluator.
		/// </summary>
		public class CParamList : List<string> { }

        /// <summary>
        /// Comparison operators to be used by Scripty.
        /// </summary>
        protected enum ECompareType
        {
            /// <summary>
            /// Operators that CompareGameVars reads from the prefix of its second operand; Equals
            /// is used when no prefix is present.
            /// </summary>
            ECT_Equals,
            ECT_NotEquals,
            ECT_Greater,
            ECT_GreaterEquals,
            ECT_Smaller,
            ECT_SmallerEquals,
        }
        #endregion

        //
        #region Methods
        /// <summary>
        /// Evaluate a SCRIPTY statement and potentially modify some game stuff.
        /// sub-classes add on top of this to define more game-related commands.
        /// </summary>
        /// <param name="inScript">Scripty.</param>
        /// <param name="oReturnVals">Script result parameter list.</param>
        /// <param name="inVerifyOnly">If true only let the script logic function parse
        /// and verify the script, report errors, etc, but NO functional changes.
        /// This is useful for catching errors early (eg at startup time) and not
        /// impacting the live running after being validated as good.</param>
        /// <returns> true or false - if the statement had been evaluated as true.</returns>
        public virtual bool Evaluate(string inContext, string inScript, out CParamList oReturnVals, bool inVerifyOnly = false)
        {
            // The list is created before any early return, so callers always receive a non-null,
            // possibly empty list; only query commands such as CFG_GET or the QUEST_IS_ and
            // QUEST_GET_ checks add entries to it.
            oReturnVals = new CParamList();

            // A null or empty script is reported but counts as handled, so it returns true like
            // any recognized command.
            if (string.IsNullOrEmpty(inScript))
            {
                Log.Warn("Scripty[" + inContext + "]: got an empty script!");
                return true;
            }

            // Debug echoing is skipped in verify mode, and only the "convo" and "quest" contexts
            // have their own config switches; other contexts are never echoed here.
            if (!inVerifyOnly)
            {
                // Some debug config flags to selectively log scripty evaluations.
                if (((inContext == "convo") && Globals.sCfg.GetBool("DEBUG.LogScriptyConvo", false)) ||
                    ((inContext == "quest") && Globals.sCfg.GetBool("DEBUG.LogScriptyQuest", false)))
                {
                    Log.Msg("Scripty[" + inContext + "]: " + inScript);
                }
            }

            // Split the single script string into the method (command) and arguments.
            string[]    cmds = Regex.Split(inScript, @"(?<=^[^""]*(?:""[^""]*""[^""]*)*) (?=(?:[^""]*""[^""]*"")*[^""]*$)");

            // The split above breaks only on a space that has an even number of double quotes on
            // each side of it, that is, outside any quoted span, and the quotes stay in the token:
            // 'LOG "door is open"' yields LOG and "door is open" with its quotes. Two adjacent
            // spaces produce an empty token between them.
            if (cmds.Length == 0)
            {
                Log.Error("Scripty[" + inContext + "]: failed to split script: " + inScript);
                return true;
            }

            // First command is always the case-insensitive method to evaluate.
            string      cmd0 = cmds[0].ToUpper();


            // General logging

            if (cmd0 == "LOG")
            {
                // Verify mode accepts the command without further checks; LOG with no text prints
                // an empty message.
                if (!inVerifyOnly)
                    Log.Msg("Scripty[" + inContext + "] Log: " + (cmds.Length > 1 ? cmds[1] : string.Empty));
            }

			else if (cmd0 == "CFG_LOGALL")
			{
				// Dumps every config variable in a single log message using the config store's
				// list string.
				if (!inVerifyOnly)
					Log.Msg("Scripty[" + inContext + "] Logging Config Vars: \n" + Globals.sCfg.GetVarListStr());
			}

            else if (cmd0 == "QUEST_LOGALL")
            {
                // If the quest manager check is false, a fixed notice is logged in place of the
                // state dump.
                if (!inVerifyOnly)
                    Log.Msg("Scripty[" + inContext + "] Logging Quest States: \n" + 
                        (PM2SceneLogicMain.Get(true).GetQuestManager() ? PM2SceneLogicMain.Get(true).GetQuestManager().GetStateLogStr() : " no Quest Manager!"));
            }


            // Basic CFG get/set

			else if (cmd0 == "CFG_GET")
			{
                // TestCmdsLength counts the command token itself, so a minimum of 2 means one
                // argument. When too few tokens are given, an error is logged, nothing is added to
                // the return list, and Evaluate still returns true.
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    // Verify mode only checks that the key exists; at run time an unknown key
                    // yields the literal string "undefined" rather than an empty entry, so a
                    // caller can tell a missing key from an empty value.
                    if (inVerifyOnly)
                    {
                        if (!Globals.sCfg.HasKey(cmds[1]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] CFG Var [" + cmds[1] + "] undefined");
                    }
                    else
                    {
                        if (Globals.sCfg.HasKey(cmds[1]))
                            oReturnVals.Add(Globals.sCfg.GetStr(cmds[1], string.Empty));
                        else
                            oReturnVals.Add("undefined");
                    }
                }
			}

			else if (cmd0 == "CFG_SET")
			{
                // Tokens after the third are ignored, so a value containing spaces must be
                // double-quoted, and because the split keeps the quotes, they are stored as part
                // of the value. Verify only checks that the key already exists, since the value
                // may be of any type.
                if (TestCmdsLength(inContext, cmds, 3))
                {
                    if (inVerifyOnly)
                    {
                        // We can't check these params better since the user could have intentionally wanted to set/get vars which were
                        // not predefined type-wise.

                        if (!Globals.sCfg.HasKey(cmds[1]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] CFG Var [" + cmds[1] + "] undefined");
                    }
                    else
                    {
					    Globals.sCfg.SetStr(cmds[1], cmds[2]);
                    }
                }
			}


            // Common complex operations

			else if (cmd0 == "DOOR_UNLOCK")
			{
                if (TestCmdsLength(inContext, cmds, 2))
                {
					// Door IDs are lower-cased before lookup, and the lookup also runs in verify
					// mode so that a missing door is reported before the script is used live.
					string						doorID = cmds[1].ToLower();
				    PM2InteractableDoorLogic    doorObj = Unity.FindObjectComponent<PM2InteractableDoorLogic>(doorID);

                    if (inVerifyOnly)
                    {
                        if (doorObj == null)
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Door not found");
                    }
                    else
                    {
					    if (doorObj)
						    doorObj.Unlock();
					    else
                            Log.Error("Scripty[" + inContext + "]: " + cmd0 + " Failed to door object or the object doesnt have a door component [" + doorID + "]");
                    }
                }
			}

			else if (cmd0 == "DOOR_UNLOCKOPEN")
			{
                if (TestCmdsLength(inContext, cmds, 2))
                {
					string						doorID = cmds[1].ToLower();
				    PM2InteractableDoorLogic    doorObj = Unity.FindObjectComponent<PM2InteractableDoorLogic>(doorID);

                    if (inVerifyOnly)
                    {
                        if (doorObj == null)
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Door not found");
                    }
                    else
                    {
					    if (doorObj)
					    {
						    // Unlock runs before Open, so a locked door is opened by this one
						    // command.
						    doorObj.Unlock();
						    doorObj.Open();
					    }
					    else
                            Log.Error("Scripty[" + inContext + "]: " + cmd0 + " Failed to door object or the object doesnt have a door component [" + doorID + "]");
                    }
                }
			}

			else if (cmd0 == "DOOR_LOCK")
			{
                if (TestCmdsLength(inContext, cmds, 2))
                {
					string						doorID = cmds[1].ToLower();
				    PM2InteractableDoorLogic    doorObj = Unity.FindObjectComponent<PM2InteractableDoorLogic>(doorID);

                    if (inVerifyOnly)
                    {
                        if (doorObj == null)
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Door not found");
                    }
                    else
                    {
					    if (doorObj)
						    doorObj.Lock();
					    else
                            Log.Error("Scripty[" + inContext + "]: " + cmd0 + " Failed to door object or the object doesnt have a door component [" + doorID + "]");
                    }
                }
			}


			else if (cmd0 == "SPAWN")
			{
                if (TestCmdsLength(inContext, cmds, 2))
                {
					string      spawnerID = cmds[1].ToLower();
                    // The optional third token is passed to SpawnObject. If it is missing, nothing
                    // changes it, and if it is not an unsigned integer, uint.TryParse sets it to
                    // 0, so "SPAWN crate_a -1" spawns with 0.
                    uint        spawnParams = 0;

                    if (cmds.Length > 2)
                        uint.TryParse(cmds[2], out spawnParams);

                    // The spawner ID is lower-cased like door IDs, and the lookup runs in both
                    // modes; verify mode only reports a missing spawner and never spawns.
                    KObjSpawner spawnerObj = Unity.FindObjectComponent<KObjSpawner>(spawnerID);

                    if (inVerifyOnly)
                    {
                        if (spawnerObj == null)
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Spawner not found");
                    }
                    else
                    {
					    if (spawnerObj)
						    spawnerObj.SpawnObject(spawnParams);
					    else
                            Log.Error("Scripty[" + inContext + "]: " + cmd0 + " Failed to find spawner of ID " + spawnerID);
                    }
                }
			}


            // Quest related

            else if (cmd0 == "QUEST_IS_QUEST_ACTIVE")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    // Verify checks existence with the quest ID as written and with null stage and
                    // task, while the run-time query lower-cases the ID. The answer is added to
                    // the return list as the string "true" or "false".
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        bool    isActive = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestActive(cmds[1].ToLower());
                        oReturnVals.Add(isActive ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_QUEST_INACTIVE")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        bool    isActive = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestInactive(cmds[1].ToLower());
                        oReturnVals.Add(isActive ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_QUEST_DONE")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        // Completed and failed quests both count as done here.
                        bool    isDone = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestCompletedOrFailed(cmds[1].ToLower());
                        oReturnVals.Add(isDone ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_GET_QUEST_STAGE")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        // The stage ID is added as the quest manager returns it, with no
                        // conversion to "true"/"false".
                        string   stageID = PM2SceneLogicMain.Get(true).GetQuestManager().GetQuestCurrentStageID(cmds[1].ToLower());
                        oReturnVals.Add(stageID);
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_QUEST_ON_STAGE")
            {
                // Needs three tokens: the quest and stage IDs, both lower-cased for the query;
                // verify passes both to HasQuestStageTask with a null task.
                if (TestCmdsLength(inContext, cmds, 3))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage not found!");
                    }
                    else
                    {
                        bool onStage = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestOnStage(cmds[1].ToLower(), cmds[2].ToLower());
                        oReturnVals.Add(onStage ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_STAGE_DONE")
            {
                if (TestCmdsLength(inContext, cmds, 3))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage not found!");
                    }
                    else
                    {
                        bool    stageDone = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestStageCompletedOrFailed(cmds[1].ToLower(), cmds[2].ToLower());
                        oReturnVals.Add(stageDone ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_TASK_DONE")
            {
                // Task queries need four tokens: quest, stage and task IDs, each lower-cased for
                // the run-time query.
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        bool    taskDone = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestTaskCompletedOrFailed(cmds[1].ToLower(), cmds[2].ToLower(), cmds[3].ToLower());
                        oReturnVals.Add(taskDone ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_IS_TASK_ACTIVE")
            {
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        bool    taskActive = PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestTaskActive(cmds[1].ToLower(), cmds[2].ToLower(), cmds[3].ToLower());
                        oReturnVals.Add(taskActive ? "true" : "false");
                    }
                }
            }

            else if (cmd0 == "QUEST_ADD")
            {
                // The commands from here on change quest state and add nothing to the return list;
                // they pass the IDs to the quest manager as written, without lower-casing them.
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().QuestAdd(cmds[1]);
                    }
                }
            }

            else if (cmd0 == "QUEST_COMPLETE")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestCompleted(cmds[1]);
                    }
                }
            }

            else if (cmd0 == "QUEST_FAIL")
            {
                if (TestCmdsLength(inContext, cmds, 2))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], null, null))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestFailed(cmds[1]);
                    }
                }
            }

            else if (cmd0 == "QUEST_TASK_ACTIVATE")
            {
                // The activate, complete, clue and fail task commands all take quest, stage and
                // task IDs and are verified with the same three-part existence check.
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestTaskActivate(cmds[1], cmds[2], cmds[3]);
                    }
                }
            }

            else if (cmd0 == "QUEST_TASK_COMPLETE")
            {
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestTaskCompleted(cmds[1], cmds[2], cmds[3]);
                    }
                }
            }

            else if (cmd0 == "QUEST_TASK_SHOW_LOC_CLUE")
            {
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        // The final true marks the task's location clue as uncovered; no command
                        // in this method passes false.
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestTaskLocClueUncovered(cmds[1], cmds[2], cmds[3], true);
                    }
                }
            }

            else if (cmd0 == "QUEST_TASK_FAIL")
            {
                if (TestCmdsLength(inContext, cmds, 4))
                {
                    if (inVerifyOnly)
                    {
                        if (!PM2SceneLogicMain.Get(true).GetQuestManager().HasQuestStageTask(cmds[1], cmds[2], cmds[3]))
                            Log.Error("Scripty Verify[" + inContext + "][" + inScript + "] Quest or Stage or Task not found!");
                    }
                    else
                    {
                        PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestTaskFailed(cmds[1], cmds[2], cmds[3]);
                    }
                }
            }


            // Game didnt recognize/handle the command

            else
                return false;

            // Every recognized command reaches here, whether or not its arguments were short or
            // its target object was missing, so true means handled, not succeeded; unrecognized
            // commands return false above.
            return true;
        }


        /// <summary>
        /// Test command parameters and log an error if we got less than required.
        /// </summary>
        /// <returns>True if there were enough parameters.</returns>
        protected bool TestCmdsLength(string inContext, string[] inCmds, int inLength)
        {
            // Example: "QUEST_IS_TASK_DONE q1 s1" has 3 tokens against a minimum of 4, so all
            // tokens joined with spaces are logged and false is returned.
            if (inCmds.Length < inLength)
            {
                string allParams = string.Empty;
                foreach (string a in inCmds)
                {
                    allParams += a + " ";
                }
                Log.Error("Scripty[" + inContext + "]: not enough params (min " + inLength + " for command: " + allParams);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Compares two the game's variables with each other; basically parses the strings
        /// and figures out if the enclosed data is a float / int / etc and then makes sure we compare
        /// the right data with the right data.
        /// 
        /// Meant to be called by classes which implement the KScriptEvaluator.
        /// </summary>
        /// <param name="inA">First operand</param>
        /// <param name="inB">Second operand (a trailing compare operand type will be stripped off based on it's content)</param>
        /// <param name="inIsCaseSensitive">Whether in string comparisons off the compared vars case should even be considered (or ignored then)</param>
        /// <returns>True if the comparison holds and false if not</returns>
        public static bool CompareGameVars(string inA, string inB, bool inIsCaseSensitive)
        {
            // Only B may carry an operator, and only as a prefix; A is used as is after trimming.
            // Both inputs must be non-null, since Trim is called on them directly.
            string          A = inA.Trim();
            string          B = inB.Trim();

            // Example: A "7" and B " >= 3 " trim to "7" and ">= 3"; the ">=" branch sets
            // GreaterEquals and leaves " 3", which the Trim after the chain reduces to "3"; both
            // parse as int, and 7 >= 3 gives true.
            ECompareType    comparison = ECompareType.ECT_Equals;
            bool            useString = false;

            // Remove leading and trailing comparison operators
            // (an entry which starts or ends with a comparison symbol means we should use the corrosponding operand)
            if (B.StartsWith("=="))
            {
                // Two-character operators are tested before their one-character prefixes ("=="
                // before "=", "<=" before "<", ">=" before ">"), so "<=5" reads as SmallerEquals
                // with value "5" rather than Smaller with "=5".
                comparison = ECompareType.ECT_Equals;
                B = B.Remove(0, 2);
            }
            else if (B.StartsWith("="))
            {
                comparison = ECompareType.ECT_Equals;
                B = B.Remove(0, 1);
            }
            else if (B.StartsWith("!="))
            {
                comparison = ECompareType.ECT_NotEquals;
                B = B.Remove(0, 2);
            }
            else if (B.StartsWith("<="))
            {
			    comparison = ECompareType.ECT_SmallerEquals;
                B = B.Remove(0, 2);
            }
            else if (B.StartsWith(">="))
            {
			    comparison = ECompareType.ECT_GreaterEquals;
                B = B.Remove(0, 2);
            }
            else if (B.StartsWith("<"))
            {
			    comparison = ECompareType.ECT_Smaller;
                B = B.Remove(0, 1);
            }
            else if (B.StartsWith(">"))
            {
			    comparison = ECompareType.ECT_Greater;
                B = B.Remove(0, 1);
            }

            // This second trim removes any spaces left between the operator and the value.
            B = B.Trim();


            // Do case-insensitive comparison if wanted
            if (!inIsCaseSensitive)
            {
                // Case folding is applied to both operands before quote stripping and type
                // detection, so in insensitive mode "Yes" and "yes" compare equal as strings.
                B = B.ToLower();
                A = A.ToLower();
            }

			// A double-quoted operand forces a string comparison of both operands: A "\"5\""
			// against B "5.0" becomes "5" versus "5.0" as text and is unequal, although both are
			// numeric.
			if (Strings.IsDoubleQuoteWrapper(A))
			{
				A = Strings.RemoveFirstLast(A);
				useString = true;
			}
			
			if (Strings.IsDoubleQuoteWrapper(B))
			{
				B = Strings.RemoveFirstLast(B);
				useString = true;
			}
			
			bool		evalRet = false;
			
		    // Typed parsing is tried only when neither operand was quoted; in each array, index 0
		    // holds A and index 1 holds B.
		    if (!useString)
		    {
				// Game var A is of on of the types that the Parser can parse, got to use the Parser then.
                int[]       compareValI = new int[2];
			    float[]     compareValF = new float[2];
                bool[]      compareValB = new bool[2];

                // Types are tried narrowest first, and both operands must parse as the same type:
                // "3" and "3.0" fail the int test but both parse as float, where they compare
                // equal.
                if (int.TryParse(A, out compareValI[0]) && int.TryParse(B, out compareValI[1]))
                {
					switch (comparison)
					{
						case ECompareType.ECT_Equals:
                            evalRet = (compareValI[0] == compareValI[1]);
							break;
						case ECompareType.ECT_NotEquals:
                            evalRet = (compareValI[0] != compareValI[1]);
							break;
						case ECompareType.ECT_Smaller:
                            evalRet = (compareValI[0] < compareValI[1]);
							break;
						case ECompareType.ECT_SmallerEquals:
                            evalRet = (compareValI[0] <= compareValI[1]);
							break;
						case ECompareType.ECT_Greater:
                            evalRet = (compareValI[0] > compareValI[1]);
							break;
						case ECompareType.ECT_GreaterEquals:
                            evalRet = (compareValI[0] >= compareValI[1]);
							break;
					}		
				}
                else if (float.TryParse(A, out compareValF[0]) && float.TryParse(B, out compareValF[1]))
                {
					switch (comparison)
					{
						case ECompareType.ECT_Equals:
                            // Float equality uses Mathf.Approximately, so values that differ only
                            // by rounding count as equal; the ordered comparisons below use the
                            // exact values.
                            evalRet = (Mathf.Approximately(compareValF[0], compareValF[1]));
							break;
						case ECompareType.ECT_NotEquals:
                            evalRet = (!Mathf.Approximately(compareValF[0], compareValF[1]));
							break;
						case ECompareType.ECT_Smaller:
                            evalRet = (compareValF[0] < compareValF[1]);
							break;
						case ECompareType.ECT_SmallerEquals:
                            evalRet = (compareValF[0] <= compareValF[1]);
							break;
						case ECompareType.ECT_Greater:
                            evalRet = (compareValF[0] > compareValF[1]);
							break;
						case ECompareType.ECT_GreaterEquals:
                            evalRet = (compareValF[0] >= compareValF[1]);
							break;
					}	
				}
                else if (Parse.BoolTryParse(A, out compareValB[0]) && Parse.BoolTryParse(B, out compareValB[1]))
                {
                    // Booleans support only equality; every other operator, including < and >, is
                    // evaluated as not-equals.
                    if (comparison == ECompareType.ECT_Equals)
                    {
                        evalRet = (compareValB[0] == compareValB[1]);
                    }
                    else
                    {
                        // (ECompareType.ECT_NotEquals)
                        evalRet = (compareValB[0] != compareValB[1]);
                    }
                }
                else // the two vars could not be parsed to a type we can compare; try comparing as strings, which bypasses all above datatypes
					useString = true;
            }
			
		    // Reached for quoted operands or when the two values share no int, float or bool type.
		    // Any operator other than equals becomes a not-equals test, so A "abc" against B
		    // "<abd" yields true.
		    if (useString)
		    {
			    // Game var A should be of type string.
				if (comparison == ECompareType.ECT_Equals)
				{
	                evalRet = (A == B);
				}
				else
				{
                    evalRet = (A != B);
                }
            }
            					
			return evalRet;
        }

        #endregion
    }
}
