/*
 * Runs quest progression every frame and exposes the queries and setters used to read and change
 * quest state. Update scans the current stage of each unfinished quest, tests each task's
 * conditions and calls the matching setter. Setters change the CState values and queue a
 * notification through NoteQuestUpdated. The queue holds at most one note per quest, keyed by
 * lowercased ID, and is turned into player messages and sounds at the end of Update. While a
 * conversation is running, the queue waits for a later frame. The quest library is fetched from
 * the current scenario on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using K;


namespace PM2.Quest
{
    public class PM2QuestSystem : MonoBehaviour
    {
        public AudioClip _SfxQuestAdded;
        public AudioClip _SfxQuestUpdated;
        public AudioClip _SfxQuestCompleted;

        /// <summary>
        /// Game time of the last quest sound. It starts at -1 so the throttle never holds back the
        /// first sound.
        /// </summary>
        protected float _LastSFXPlayTime = -1.0f;

        /// <summary>
        /// Pending notifications keyed by lowercased quest ID. NoteQuestUpdated fills it, and
        /// Update empties it through ClearQuestNotifications after showing the notes.
        /// </summary>
        protected Dictionary<string, CNotification> _QuestNotifications = new Dictionary<string, CNotification>();

        protected PM2Library_Quests QuestLib()
        {
            return PM2GameController.GetScenario().LibQuest();
        }

        /// <summary>
        /// Returns the first quest in library order whose state is Active, or null when none is
        /// active or the library is missing. Several quests can be Active at once, so list order
        /// decides which one drives the waypoint and the '&gt;' follow-up message.
        /// </summary>
        public CQuest GetActiveQuest()
        {
            if (!QuestLib())
                return null;
            foreach (CQuest kvp in QuestLib()._Quests)
            {
                if (kvp._State._State == EState.Active)
                    return kvp;
            }

            return null;
        }

        public virtual void Update()
        {
            if (!QuestLib())
                return;
            // Progression pauses entirely while the scene reports that gameplay should not update,
            // so no conditions are polled then.
            if (!PM2SceneLogicMain.Get(true).ShouldGameplayUpdate())
                return;

            foreach (CQuest q in QuestLib()._Quests)
            {
                if (q.IsStateCompletedOrFailed())
                    continue;

                // An unfinished quest is expected to have a current stage that is not finished. If
                // it doesn't, the quest is logged and skipped instead of evaluated.
                CStage s = q.GetCurrentStage();
                if (s == null || s.IsStateCompletedOrFailed())
                {
                    K.Log.Error("Quest: Quest [" + q._ID + "] is on stage " + (s != null ? s._ID : " NULL ") +
                    " which is either NULL or completed! something is wrong!");
                    continue;
                }

                foreach (CTask t in s._Tasks)
                {
                    // Each task makes at most one transition per frame. Inactive tasks check only
                    // the show condition. Active tasks check completion first and test the clue
                    // condition only if they did not complete this frame. Completed and failed
                    // tasks are not evaluated.
                    if (t._State._State == EState.Inactive && t._ShowCondition.Check())
                    {
                        SetQuestTaskActivate(q._ID, s._ID, t._ID);
                    }
                    else if (t._State._State == EState.Active)
                    {
                        if (t._CompleteCondition.Check())
                        {
                            SetQuestTaskCompleted(q._ID, s._ID, t._ID);
                        }
                        else if (t._LocClueRevealCondition.Check())
                        {
                            // This runs every frame while the condition holds, but the setter
                            // queues a note only when the flag actually changes.
                            SetQuestTaskLocClueUncovered(q._ID, s._ID, t._ID, true);
                        }
                    }
                }
            }

            // Returning here skips ClearQuestNotifications, so notes queued during a conversation
            // stay pending and are shown after it ends.
            if (PM2SceneLogicMain.Get(true).GetConvoManager().IsConversing())
            {
                return;
            }

            CQuest activeQuest = GetActiveQuest();
            foreach (KeyValuePair<string, CNotification> kvp in GetQuestNotifications())
            {
                string notification;
                AudioClip clip = null;

                // State-change notes are worded from the quest's live state, not from the
                // _NewState snapshot. Ordinary updates always use 'quest_updated'.
                if (kvp.Value._QuestStateChange)
                {
                    switch (kvp.Value._Quest._State._State)
                    {
                        case EState.Active:
                            notification = K.Lang.GetStr("notification", "quest_added", new string[] { kvp.Value._Quest.GetTitleLocalized() });
                            clip = _SfxQuestAdded;
                            break;
                        case EState.Failed:
                            notification = K.Lang.GetStr("notification", "quest_failed", new string[] { kvp.Value._Quest.GetTitleLocalized() });
                            clip = _SfxQuestCompleted;
                            break;
                        case EState.Completed:
                            notification = K.Lang.GetStr("notification", "quest_completed", new string[] { kvp.Value._Quest.GetTitleLocalized() });
                            clip = _SfxQuestCompleted;
                            break;
                        default:
                            notification = K.Lang.GetStr("notification", "quest_updated", new string[] { kvp.Value._Quest.GetTitleLocalized() });
                            break;
                    }
                }
                else
                {
                    notification = K.Lang.GetStr("notification", "quest_updated", new string[] { kvp.Value._Quest.GetTitleLocalized() });
                }

                // Plain updates, and any case whose chosen clip is unassigned, fall back to the
                // update sound.
                if (clip == null)
                    clip = _SfxQuestUpdated;

                // Sounds are limited to one per half second of game time, but every message is
                // still sent. After a sound at 10.0 the next plays only after 10.5, so several
                // quests changing in the same frame produce one sound.
                if (clip && PM2SceneLogicMain.Get(true).GetGameTime() > _LastSFXPlayTime + 0.5f)
                {
                    PM2GameController.GetAudioMan().PlaySfx2D(clip, 1f, 1f);
                    _LastSFXPlayTime = PM2SceneLogicMain.Get(true).GetGameTime();
                }

                PM2SceneLogicMain.Get(true).SendPlayerNotification(notification);
                // For the active quest a second line names its first active task. When there is no
                // active task it reads just '> '.
                if (kvp.Value._Quest == activeQuest)
                {
                    PM2SceneLogicMain.Get(true).SendPlayerNotification("> " + activeQuest.GetFirstTaskTitle() );
                }
            }

            ClearQuestNotifications();
        }

        /// <summary>
        /// Builds a dump of every quest, stage and task state, one per line: quests at the left
        /// margin as 'QUEST.&lt;id&gt; = &lt;state&gt;', stages indented one tab, tasks two.
        /// </summary>
        public string GetStateLogStr()
        {
            string str = string.Empty;
            foreach (CQuest q in QuestLib()._Quests)
            {
                str += "QUEST." + q._ID + " = " + q._State._State.ToString() + "\n";
                foreach (CStage s in q._Stages)
                {
                    str += "\t" + s._ID + " = " + s._State._State.ToString() + "\n";
                    foreach (CTask t in s._Tasks)
                    {
                        str += "\t\t" + t._ID + " = " + t._State._State.ToString() + "\n";
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Only logs; it changes nothing, and callers go on to do their own lookups. The stage is
        /// checked only when a stage ID is given and the task only when both are given. It stops at
        /// the first missing level.
        /// </summary>
        protected void VerifyQuestStageTask(string inFunctionName, string inQuestID, string inQuestStageID="", string inQuestTaskID="")
        {
            if (QuestLib() == null)
                return;

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q == null)
            {
                K.Log.Error("PM2Quest: " + inFunctionName + ": Quest DNE [" + inQuestID + "]");
                return;
            }
            if (!string.IsNullOrEmpty(inQuestStageID))
            {
                CStage s = q.GetStage(inQuestStageID);
                if (s == null)
                {
                    K.Log.Error("PM2Quest: " + inFunctionName + ": Quest Stage DNE [" + inQuestID + "." + inQuestStageID + "]");
                    return;
                }

                if (!string.IsNullOrEmpty(inQuestTaskID))
                {
                    CTask t = s.GetTask(inQuestTaskID);
                    if (t == null)
                    {
                        K.Log.Error("PM2Quest: " + inFunctionName + ": Quest Stage Task DNE [" + inQuestID + "." + inQuestStageID + "." + inQuestTaskID + "]");
                    }
                }
            }
        }

        /// <summary>
        /// Silent version of the same walk. Empty stage or task IDs are not checked, so a quest ID
        /// alone is enough for true. The waypoint manager uses this to validate marker names.
        /// </summary>
        public bool HasQuestStageTask(string inQuestID, string inQuestStageID, string inQuestTaskID)
        {
            if (QuestLib() == null)
                return false;

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q == null)
                return false;
            if (!string.IsNullOrEmpty(inQuestStageID))
            {
                CStage s = q.GetStage(inQuestStageID);
                if (s == null)
                    return false;

                if (!string.IsNullOrEmpty(inQuestTaskID))
                {
                    CTask t = s.GetTask(inQuestTaskID);
                    if (t == null)
                        return false;
                }
            }

            return true;
        }

        public bool IsQuestActive(string inQuestID)
        {
            VerifyQuestStageTask("IsQuestActive", inQuestID);

            // An unknown quest gives false after the verify log.
            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                return q._State._State == EState.Active;
            }

            return false;
        }

        public bool IsQuestInactive(string inQuestID)
        {
            VerifyQuestStageTask("IsQuestInactive", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                return q._State._State == EState.Inactive;
            }

            return false;
        }

        public bool IsQuestCompletedOrFailed(string inQuestID)
        {
            VerifyQuestStageTask("IsQuestCompletedOrFailed", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                return (q._State._State == EState.Completed || q._State._State == EState.Failed);
            }

            return false;
        }

        /// <summary>
        /// Lowercased so callers can compare without case. Empty when the quest is unknown or has
        /// no current stage, as after its last stage finished.
        /// </summary>
        public string GetQuestCurrentStageID(string inQuestID)
        {
            VerifyQuestStageTask("GetQuestCurrentStageID", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                if (q.GetCurrentStage() != null)
                    return q.GetCurrentStage()._ID.ToLower();
            }

            return string.Empty;
        }

        public bool IsQuestOnStage(string inQuestID, string inStageID)
        {
            VerifyQuestStageTask("IsQuestOnStage", inQuestID, inStageID);
            // Compares lowercased IDs, so a quest past its last stage is on no stage and gives
            // false.
            return GetQuestCurrentStageID(inQuestID) == inStageID.ToLower();
        }

        public bool IsQuestStageCompletedOrFailed(string inQuestID, string inStageID)
        {
            VerifyQuestStageTask("IsQuestStageCompletedOrFailed", inQuestID, inStageID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    return (s._State._State == EState.Completed || s._State._State == EState.Failed);
                }
            }

            return false;
        }

        public bool IsQuestTaskActive(string inQuestID, string inStageID, string inTaskID)
        {
            VerifyQuestStageTask("IsQuestTaskActive", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                // A task counts as active only when the quest is Active and the stage is the
                // current one. A task left Active on another stage gives false.
                if (q._State._State == EState.Active)
                {
                    CStage s = q.GetStage(inStageID);
                    if (s != null)
                    {
                        // if quest is on that given quest stage THEN check for task state
                        if (q.GetCurrentStage() == s)
                        {
                            CTask t = s.GetTask(inTaskID);
                            if (t != null)
                            {
                                return t._State._State == EState.Active;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike IsQuestTaskActive, this checks the task state on any stage, current or not.
        /// </summary>
        public bool IsQuestTaskCompletedOrFailed(string inQuestID, string inStageID, string inTaskID)
        {
            VerifyQuestStageTask("IsQuestTaskCompletedOrFailed", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    CTask t = s.GetTask(inTaskID);
                    if (t != null)
                    {
                        return (t._State._State == EState.Completed || t._State._State == EState.Failed);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only an Inactive quest can be added. A quest that is already active, completed or failed
        /// stays as it is and gets a verbose warning. Adding changes only the quest state, not the
        /// stage index or the stage states.
        /// </summary>
        public void QuestAdd(string inID)
        {
            VerifyQuestStageTask("QuestAdd", inID);

            CQuest q = QuestLib().GetQuest(inID);
            if (q == null)
            {
                K.Log.Error("QuestAdd: Didn't find quest: " + inID);
                return;
            }

            if (q._State._State != EState.Inactive)
            {
                K.Log.WarnVerbose("Adding Quest, but it's already added or completed: " + inID);
                return;
            }

            K.Log.Msg("Adding Quest: " + q._ID);
            q._State._State = EState.Active;
            // Queued as a state change so it shows as 'quest added', unless the quest hides added
            // notifications.
            NoteQuestUpdated(new CNotification(q, true));
        }

        public void SetQuestCompleted(string inQuestID)
        {
            VerifyQuestStageTask("SetQuestCompleted", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                // A finished quest stays as it is, so completing a failed quest or failing a
                // completed one does nothing.
                if (!q.IsStateCompletedOrFailed())
                {
                    q._State._State = EState.Completed;
                    NoteQuestUpdated(new CNotification(q, true));
                }
            }
            else
            {
                K.Log.Error("SetQuestCompleted: Didn't find quest: " + inQuestID);
            }
        }

        public void SetQuestFailed(string inQuestID)
        {
            VerifyQuestStageTask("SetQuestFailed", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q == null)
            {
                K.Log.Error("SetQuestFailed: Didn't find quest: " + inQuestID);
                return;
            }

            if (!q.IsStateCompletedOrFailed())
            {
                q._State._State = EState.Failed;
                NoteQuestUpdated(new CNotification(q, true));
            }
        }

        /// <summary>
        /// The stage is marked Completed even if it is not current. Only when it is current does
        /// the quest move on through AdvanceStage, which completes the whole quest if this was the
        /// last stage.
        /// </summary>
        public void SetQuestStageCompleted(string inQuestID, string inStageID)
        {
            VerifyQuestStageTask("SetQuestStageCompleted", inQuestID, inStageID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    s._State._State = EState.Completed;
                    NoteQuestUpdated(new CNotification(q));
                    if (q.GetCurrentStage() == s)
                    {
                        AdvanceStage(q);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the stage ID into an index and delegates. An unknown stage ID does nothing beyond
        /// the verify log.
        /// </summary>
        public void SetQuestStage(string inQuestID, string inStageID, bool inCompletePreviousStages = false)
        {
            VerifyQuestStageTask("SetQuestStage", inQuestID, inStageID);
            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                int stageIndex = q.GetStageIndex(inStageID);
                if (stageIndex != -1)
                {
                    SetQuestStageNum(inQuestID, stageIndex, inCompletePreviousStages);
                }
            }
        }

        /// <summary>
        /// Sets the current stage of the given quest ID to the given stage index.
        /// </summary>
        /// <param name="inCompletePreviousStages">Specifies whether the previous stages should be marked as completed or not.
        /// if false the stages that are skipped will stay in inactive state. if true they will be marked complete.</param>
        public void SetQuestStageNum(string inQuestID, int inStageNumber, bool inCompletePreviousStages = false)
        {
            // Only the quest is verified here, since the target is given as an index.
            VerifyQuestStageTask("SetQuestStageNum", inQuestID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                // Returns early when the quest is already on the target, and ignores numbers
                // outside the stage list.
                if (q._State._CurrentStageIndex == inStageNumber)
                    return;

                if (inStageNumber >= 0 && inStageNumber < q._Stages.Count)
                {

                    if (inStageNumber > q._State._CurrentStageIndex)
                    {
                        // NORMAL: advance quest stage normally (complete all currently skipped stages)
                        if (inCompletePreviousStages)
                        {
                            // Each AdvanceStage call completes the current stage, activates the
                            // next and queues notes. Going from 1 to 3, stage 1 completes, stage 2
                            // activates and then completes, and stage 3 becomes Active.
                            while (q._State._CurrentStageIndex != inStageNumber)
                            {
                                AdvanceStage(q);
                            }
                        }
                        // QUICK-JUMP-FORWARD: jump forward quest stages, leave all skipped stages in previous state
                        else
                        {
                            // Only the old current stage and the target change; the stages in
                            // between keep their previous states.
                            q.GetCurrentStage()._State._State = EState.Completed;
                            q._State._CurrentStageIndex = inStageNumber;
                            q.GetCurrentStage()._State._State = EState.Active;
                        }
                    }
                    else
                    {
                        // QUICK-JUMP-BACKWARD: just jump to the previous stage, leave all post-stages in whatever state, and set this one as active
                        while (q._State._CurrentStageIndex != inStageNumber)
                        {
                            // Moving back sets each stage from the current one down to just above
                            // the target to Inactive. Going from 3 to 1, stages 3 and 2 become
                            // Inactive and stage 1 becomes Active. Task states are not touched.
                            q.GetCurrentStage()._State._State = EState.Inactive;
                            q._State._CurrentStageIndex--;
                        }
                        q.GetCurrentStage()._State._State = EState.Active;
                    }

                    // One plain update note covers whichever of the three paths ran.
                    NoteQuestUpdated(new CNotification(q));
                }
            }
        }

        /// <summary>
        /// Completes the current stage when the index is valid, then steps the index by one. If the
        /// new index is above zero and below the count, that stage is activated. Otherwise the
        /// whole quest is marked Completed with a state-change note. With 3 stages, advancing from
        /// index 2 gives 3, which completes the quest, and GetCurrentStage then returns null.
        /// </summary>
        protected void AdvanceStage(CQuest inQuest)
        {
            if (inQuest._State._CurrentStageIndex >= 0 && inQuest._State._CurrentStageIndex < inQuest._Stages.Count)
                inQuest._Stages[inQuest._State._CurrentStageIndex]._State._State = EState.Completed;

            inQuest._State._CurrentStageIndex++;

            if (inQuest._State._CurrentStageIndex > 0 && inQuest._State._CurrentStageIndex < inQuest._Stages.Count)
            {
                inQuest._Stages[inQuest._State._CurrentStageIndex]._State._State = EState.Active;
                NoteQuestUpdated(new CNotification(inQuest));
            }
            else
            {
                inQuest._State._State = EState.Completed;
                NoteQuestUpdated(new CNotification(inQuest, true));
                K.Log.MsgVerbose("Quest " + inQuest._ID + " completed because last stage finished!");
            }
        }

        public void SetQuestTaskActivate(string inQuestID, string inStageID, string inTaskID)
        {
            VerifyQuestStageTask("SetQuestTaskActivated", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    CTask t = s.GetTask(inTaskID);
                    if (t != null)
                    {
                        // Only Inactive tasks are activated, so finished tasks cannot be reopened
                        // through this call.
                        if (t._State._State == EState.Inactive)
                        {
                            t._State._State = EState.Active;
                            NoteQuestUpdated(new CNotification(q));
                        }
                    }
                }
            }
        }
        public void SetQuestTaskLocClueUncovered(string inQuestID, string inStageID, string inTaskID, bool inVal)
        {
            VerifyQuestStageTask("SetQuestTaskLocClueUncovered", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    CTask t = s.GetTask(inTaskID);
                    if (t != null)
                    {
                        // A finished task keeps its clue flag, and a note is queued only when the
                        // value really changes.
                        if (!t.IsStateCompletedOrFailed() && t._State._HasUncoveredLocationClue != inVal)
                        {
                            t._State._HasUncoveredLocationClue = inVal;
                            NoteQuestUpdated(new CNotification(q));
                        }
                    }
                }
            }
        }
        public void SetQuestTaskCompleted(string inQuestID, string inStageID, string inTaskID)
        {
            VerifyQuestStageTask("SetQuestTaskCompleted", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    CTask t = s.GetTask(inTaskID);
                    if (t != null)
                    {
                        // A task is completed only once; repeat calls do nothing.
                        if (!t.IsStateCompletedOrFailed())
                        {
                            t._State._State = EState.Completed;
                            NoteQuestUpdated(new CNotification(q));
                            if (t._OnCompleteAddNextTask)
                            {
                                // Finds the task's position by case-insensitive ID and directly
                                // activates the next task in list order, whatever its state and
                                // without a separate note. Completing the last task with this flag
                                // set only logs an error.
                                for (int i = 0; i < s._Tasks.Count; i++)
                                {
                                    if (s._Tasks[i]._ID.ToLower() == inTaskID.ToLower())
                                    {
                                        if (i < s._Tasks.Count - 1)
                                        {
                                            s._Tasks[i + 1]._State._State = EState.Active;
                                        }
                                        else
                                        {
                                            K.Log.Error("Quest Stage Task [" + inQuestID + "." + inStageID + "." + inTaskID + "] completed and trying to change next task but it is the last task.");
                                        }
                                    }
                                }
                            }
                            // AdvanceStage works on the quest's current stage index, so it moves
                            // the quest on from its current stage whichever stage this task
                            // belongs to.
                            if (t._OnCompleteAdvanceStage)
                            {
                                AdvanceStage(q);
                            }
                        }
                    }
                }
            }
        }
        public void SetQuestTaskFailed(string inQuestID, string inStageID, string inTaskID)
        {
            VerifyQuestStageTask("SetQuestTaskFailed", inQuestID, inStageID, inTaskID);

            CQuest q = QuestLib().GetQuest(inQuestID);
            if (q != null)
            {
                CStage s = q.GetStage(inStageID);
                if (s != null)
                {
                    CTask t = s.GetTask(inTaskID);
                    if (t != null)
                    {
                        if (!t.IsStateCompletedOrFailed())
                        {
                            t._State._State = EState.Failed;
                            NoteQuestUpdated(new CNotification(q));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is queued when update notifications are off in config, when the quest disables
        /// them, when the quest is still Inactive, or for the 'added' note of a quest that hides
        /// it. Completed and Failed notes pass these checks.
        /// </summary>
        protected void NoteQuestUpdated(CNotification inNote)
        {
            if (!K.Globals.sCfg.GetBool("GAME.ShowQuestUpdateNotifications", true))
                return;

            if (!inNote._Quest._ShowUpdateNotification)
                return;

            if (inNote._Quest._State._State == EState.Inactive)
                return;

            if (inNote._QuestStateChange && inNote._Quest._State._State == EState.Active && !inNote._Quest._ShowAddedNotification)
                return;

            // One note per quest per flush. A state-change note replaces a plain one but is never
            // replaced itself. A task completion note followed by AdvanceStage completing the
            // quest leaves only the state-change note, shown as 'quest completed'.
            if (_QuestNotifications.ContainsKey(inNote._QuestID))
            {
                // Only overwrite non-state change notes
                if (!_QuestNotifications[inNote._QuestID]._QuestStateChange)
                    _QuestNotifications[inNote._QuestID] = inNote;
            }
            else
            {
                _QuestNotifications.Add(inNote._QuestID, inNote);
            }
        }

        public Dictionary<string, CNotification> GetQuestNotifications()
        {
            return _QuestNotifications;
        }

        public void ClearQuestNotifications()
        {
            _QuestNotifications.Clear();
        }

        /// <summary>
        /// A queued notification. _QuestID is lowercased to serve as the queue key, and _NewState
        /// records the quest state at the moment the note was created.
        /// </summary>
        public class CNotification
        {
            public CQuest _Quest;
            public string _QuestID;
            public bool _QuestStateChange;
            public EState _NewState = EState.Active;

            public CNotification(CQuest inQuest, bool inIsStateChange = false)
            {
                _Quest = inQuest;
                _QuestID = inQuest._ID.ToLower();
                _QuestStateChange = inIsStateChange;
                _NewState = inQuest._State._State;
            }
        }
    }
}
