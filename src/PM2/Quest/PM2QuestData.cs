/*
 * Holds the authored quest data and its runtime progress. A quest owns an ordered list of stages,
 * each stage owns a list of tasks, and each level carries a nested CState with the values that
 * change during play. Progress through a quest is one index into its stage list, which
 * GetCurrentStage reads back. The text getters return either the authored strings or localized
 * ones looked up under dotted keys built from the parent IDs, so callers must pass the quest and
 * stage IDs down. CCondition holds a script expression that is split into terms and evaluated one
 * term at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using K;


namespace PM2.Quest
{
    /// <summary>
    /// A quest definition. The two notification flags are read by the quest system when it queues
    /// notifications, and _State holds the live state and current stage index.
    /// </summary>
    [Serializable]
    public class CQuest
    {
        public string _ID;
        public EState _InitialState;
        public string _Title;
        [Multiline] public string _Description;
        [HideInInspector] public bool _EditorIsUnfolded;
        public bool _ShowUpdateNotification = true;
        public bool _ShowAddedNotification = true;

        /// <summary>
        /// Order matters: the stage index in _State points into this list, and advancing moves to
        /// the next entry.
        /// </summary>
        public List<CStage> _Stages = new List<CStage>();

        [SerializeThis]
        public CState _State;

        /// <summary>
        /// Matches IDs without regard to case and returns the first match, or null when there is
        /// none.
        /// </summary>
        public CStage GetStage(string inStageID)
        {
            foreach (CStage s in _Stages)
            {
                if (s._ID.ToLower() == inStageID.ToLower())
                    return s;
            }

            return null;
        }

        /// <summary>
        /// Uses the same case-insensitive match as GetStage but returns the list position, or -1
        /// when the ID is absent. SetQuestStage uses it to turn a stage ID into an index.
        /// </summary>
        public int GetStageIndex(string inStageID)
        {
            int i = 0;
            foreach (CStage s in _Stages)
            {
                if (s._ID.ToLower() == inStageID.ToLower())
                    return i;
                i++;
            }

            return -1;
        }

        /// <summary>
        /// An index equal to the stage count means the quest has moved past its last stage, so it
        /// returns null without logging. Only indices below zero or above the count are logged as
        /// errors. With 3 stages, index 3 quietly gives null and index 4 logs an error.
        /// </summary>
        public CStage GetCurrentStage()
        {
            if (_State != null)
            {
                if (_State._CurrentStageIndex < 0 || _State._CurrentStageIndex > _Stages.Count)
                {
                    K.Log.Error("Quest [" + _ID + "] has an invalid Current Stage Index [" + _State._CurrentStageIndex + "]");
                    return null;
                }
                if (_State._CurrentStageIndex == _Stages.Count)
                    return null;

                return _Stages[_State._CurrentStageIndex];
            }

            return null;
        }

        public bool IsStateCompletedOrFailed()
        {
            return (_State != null && (_State._State == EState.Completed || _State._State == EState.Failed));
        }

        /// <summary>
        /// Feeds the '&gt;' follow-up notification. Returns the title of the first Active task of
        /// the current stage, or null when there is no current stage or no active task.
        /// </summary>
        public string GetFirstTaskTitle()
        {
            CStage s = GetCurrentStage();
            if (s != null)
            {
                CTask t = s.GetFirstActiveTask();
                if (t != null)
                {
                    return t.GetTitleLocalized(_ID, s._ID);
                }
            }

            return null;
        }

        /// <summary>
        /// Localization is on unless config turns it off. The key is '&lt;questID&gt;_title' in the
        /// 'quests' table.
        /// </summary>
        public string GetTitleLocalized()
        {
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", _ID + "_title");
            else
                return _Title;
        }

        public string GetDescriptionLocalized()
        {
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", _ID + "_description");
            else
                return _Description;
        }

        [Serializable]
        [SerializeAll]
        public class CState
        {
            public EState _State;
            public int _CurrentStageIndex;
        }
    }

    [Serializable]
    public class CStage
    {
        public string _ID;
        public EState _InitialState;
        public string _Title;
        public string _Description;
        [HideInInspector] public bool _EditorIsUnfolded = true;

        public List<CTask> _Tasks = new List<CTask>();

        [SerializeThis]
        public CState _State = new CState();

        public CTask GetFirstActiveTask()
        {
            foreach (CTask t in _Tasks)
            {
                if (t._State._State == EState.Active)
                    return t;
            }

            return null;
        }

        public CTask GetTask(string inID)
        {
            foreach (CTask t in _Tasks)
            {
                if (t._ID.ToLower() == inID.ToLower())
                    return t;
            }

            return null;
        }

        public bool IsStateCompletedOrFailed()
        {
            return (_State != null && (_State._State == EState.Completed || _State._State == EState.Failed));
        }

        public string GetTitleLocalized(string inQID)
        {
            // A stage authored with the title 'n/a' shows no title. This check comes before the
            // localization switch, so it applies in both modes.
            if (_Title == "n/a")
                return string.Empty;

            // Stage keys are prefixed with the quest ID: quest 'q1' with stage 's2' looks up
            // 'q1.s2_title'.
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", inQID + "." + _ID + "_title");
            else
                return _Title;
        }

        public string GetDescriptionLocalized(string inQID)
        {
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", inQID + "." + _ID + "_description");
            else
                return _Description;
        }

        [Serializable]
        [SerializeAll]
        public class CState
        {
            public EState _State;
        }
    }

    [Serializable]
    public class CTask
    {
        public string _ID;
        public EState _InitialState;
        public string _Title;
        public string _Description;
        public string _LocationClue;
        /// <summary>
        /// When set, completing this task activates the next task in the stage's list.
        /// _OnCompleteAdvanceStage moves the quest on to its next stage.
        /// </summary>
        public bool _OnCompleteAddNextTask;
        public bool _OnCompleteAdvanceStage;

        /// <summary>
        /// The quest system polls these conditions each frame. Show activates an inactive task,
        /// complete finishes an active one, and the clue condition uncovers the location clue.
        /// </summary>
        public CCondition _ShowCondition = new CCondition();
        public CCondition _CompleteCondition = new CCondition();
        public CCondition _LocClueRevealCondition = new CCondition();

        [SerializeThis]
        public CState _State = new CState();

        public bool IsStateCompletedOrFailed()
        {
            return (_State != null && (_State._State == EState.Completed || _State._State == EState.Failed));
        }

        public string GetTitleLocalized(string inQID, string inSID)
        {
            // Task keys carry both parents, for example 'q1.s2.t3_title'.
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", inQID + "." + inSID + "." + _ID + "_title");
            else
                return _Title;
        }

        public string GetDescriptionLocalized(string inQID, string inSID)
        {
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", inQID + "." + inSID + "." + _ID + "_description");
            else
                return _Description;
        }

        public string GetLocationClueLocalized(string inQID, string inSID)
        {
            if (K.Globals.sCfg.GetBool("LOCALIZATION.ShouldLocalizeQuests", true))
                return K.Lang.GetStr("quests", inQID + "." + inSID + "." + _ID + "_locationclue");
            else
                return _LocationClue;
        }

        [Serializable]
        [SerializeAll]
        public class CState
        {
            public EState _State;
            public bool _HasUncoveredLocationClue;
        }
    }

    [Serializable]
    public class CCondition
    {
        public string _Condition;

        public void Verify()
        {
            Check(true);
        }

        /// <summary>
        /// An empty or null expression is false. If the text contains any '&amp;', it is split on
        /// '&amp;' and every term must be true. Otherwise it is split on '|' and one true term is
        /// enough, so '&amp;' and '|' are never combined in one expression. In verify mode every
        /// term is passed to the evaluator with the verify flag and the results are ignored.
        /// </summary>
        public bool Check(bool inIsVerify = false)
        {
            if (string.IsNullOrEmpty(_Condition))
                return false;

            bool isAndCondition = _Condition.Contains("&");
            string[] terms = _Condition.Split(isAndCondition ? '&' : '|');
            foreach (string t in terms)
            {
                string term = t.Trim();
                KScriptEvaluator.CParamList outParams;
                PM2GameController.GetScripty().Evaluate("quest", term, out outParams, inIsVerify);

                //do not evaluate result if in verify mode
                if (inIsVerify)
                    continue;

                // A term that yields no output is logged and skipped, so it neither fails an AND
                // nor satisfies an OR.
                if (outParams.Count == 0)
                {
                    K.Log.Error("Quest Condition, Scripty returned NO params for term: " + term);
                    continue;
                }

                // A term is true when its first output is 'true' in any case, or '1'. Anything
                // else is false.
                bool b = (outParams[0].ToLower() == "true" || outParams[0] == "1");

                // The loop stops early: 'a & b' stops at the first false term and 'a | b' at the
                // first true one, and the remaining terms are not evaluated.
                if (isAndCondition && !b)
                    return false;
                if (!isAndCondition && b)
                    return true;
            }

            // Reached when no term ended the loop early: either every AND term was true or
            // skipped, or no OR term was true.
            return isAndCondition;
        }
    }
}
