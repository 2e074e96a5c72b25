/*
 * Fills an investigation log screen with one panel per suspect. For each panel, Start shows the
 * matching quest's current tasks and lists the clue vignettes the player has already viewed. Quest
 * state comes from the scenario's quest library. Vignette viewing history comes from the main
 * scene logic. Task lines use sprite markup for checkboxes. Each vignette button stores its
 * vignette name in control metadata, so a click can open that vignette. Another handler opens the
 * inventory screen.
 */
using UnityEngine;
using PM2;
using K;
using System.Collections.Generic;
using PM2.Quest;
using PM2.Vignette;
using K.Gui;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicInvestigationLog : KGuiScreenLogic
    {
        public Texture2D _UnknownPortraitText;

        [Header("Associated vignettes")]
        public List<GameObject> _BorovikVignettes;
        public List<GameObject> _TeldelinVignettes;
        public List<GameObject> _PogromskiVignettes;
        public List<GameObject> _BoyelVignettes;
        public List<GameObject> _BarmanVignettes;

        protected PM2Library_Quests _QuestLibrary;
        protected PM2Library_Vignettes _VignetteLibrary;
        /// <summary>
        /// Both libraries must be fetched before the panel updates, since UpdateQuestInfo reads
        /// _QuestLibrary.
        /// </summary>
        public override void Start()
        {
            base.Start();

            _VignetteLibrary = PM2GameController.GetScenario().LibVig();
            _QuestLibrary = PM2GameController.GetScenario().LibQuest();

            UpdateQuestInfo("pnlPogromski", "InvestigatePogromski", "portraitPogromski");
            UpdateQuestInfo("pnlTeldelin", "InvestigateTeldelin", "portraitTeldelin");
            UpdateQuestInfo("pnlBorovik", "InvestigateBorovik", "portraitBorovik");
            UpdateQuestInfo("pnlBoyel", "InvestigateBoyel", "portraitBoyel");

            UpdateCluesPanel("pnlPogromski", _PogromskiVignettes);
            UpdateCluesPanel("pnlTeldelin", _TeldelinVignettes);
            UpdateCluesPanel("pnlBorovik", _BorovikVignettes);
            UpdateCluesPanel("pnlBoyel", _BoyelVignettes);
        }
        /// <summary>
        /// First hides every button named item0, item1 and so on until a name is missing. It then
        /// fills those buttons in order, using only vignettes the player has viewed.
        /// </summary>
        protected void UpdateCluesPanel(string inPanelName, List<GameObject> inVigs)
        {
            dfPanel rParent = Unity.GetChildComponentRecursive<dfPanel>(gameObject,inPanelName);
            dfPanel rVigListPanel = rParent.transform.Find("pnlVignettes").gameObject.GetComponent<dfPanel>();
            dfButton rCurVigButton = rVigListPanel.Find("item0").GetComponent<dfButton>();

            // First disable all buttons.
            {
                int idx = 0;
                // Stops at the first gap in numbering, so a button after a missing index is left
                // as it was.
                while (rCurVigButton != null)
                {
                    rCurVigButton.gameObject.SetActive(false);

                    idx++;
                    dfControl rNext = rVigListPanel.Find("item" + idx);
                    if (rNext)
                    {
                        rCurVigButton = rNext.GetComponent<dfButton>();
                    }
                    else
                    {
                        rCurVigButton = null;
                    }
                }
            }

            // Now activate buttons for every vignette found.
            int curValidVig = 0;
            // Viewed vignettes are packed from item0 upward whatever their list position; if only
            // the second of three was viewed, it appears on item0.
            for (int j = 0; j < inVigs.Count; ++j)
            {
                // Only display it if we saw it.
                if (PM2SceneLogicMain.Get().HasPlayerViewedVignette(inVigs[j].name))
                {
                    Transform nextButton = rVigListPanel.gameObject.transform.Find("item" + curValidVig);
                    if (nextButton)
                    {
                        rCurVigButton = nextButton.gameObject.GetComponent<dfButton>();
                        curValidVig++;
                    }
                    else
                    {
                        // When buttons run out, the counter stays put, so every further viewed
                        // vignette logs the same error.
                        rCurVigButton = null;
                    }

                    if (rCurVigButton == null)
                    {
                        Log.Error("KarGuiScreenLogicInvestigationLog doesn't have enough Vignette buttons for panel " + inPanelName);
                        continue;
                    }
                    KarGuiControlMetadata rMeta = rCurVigButton.GetComponent<KarGuiControlMetadata>();
                    if (rMeta == null)
                    {
                        rMeta = rCurVigButton.gameObject.AddComponent<KarGuiControlMetadata>();
                    }
                    rCurVigButton.gameObject.SetActive(true);
                    rCurVigButton.Text = inVigs[j].GetComponent<PM2VignetteObject>().GetTitleLocalized();
                    // The vignette's object name is stored under "vig" for OnVignetteBtnClick.
                    rMeta._Data.SetOrAdd("vig", inVigs[j].name);
                }
            }
        }
        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();

			_QuestLibrary = PM2GameController.GetScenario().LibQuest();
        }

        /// <summary>
        /// Does nothing per frame; panels are filled only in Start.
        /// </summary>
        public override void UpdateGuiScreen()
        {
        }

        /// <summary>
        /// The header shows the panel ID without its first three characters, so "pnlPogromski"
        /// becomes "Pogromski". An inactive or missing quest instead gets "????" and the unknown
        /// portrait.
        /// </summary>
        protected void UpdateQuestInfo(string inPanelID, string inQuestID, string inPortraitName)
        {
            dfPanel rPanel = Unity.GetChildComponentRecursive<dfPanel>(gameObject, inPanelID);
            dfLabel headerLabel = rPanel.transform.Find("header").gameObject.GetComponent<dfLabel>();
            headerLabel.Text = inPanelID.Substring(3);
            dfLabel questInfoLabel = Unity.GetChildComponentRecursive<dfLabel>(rPanel.gameObject, "quest_info");

            // The portrait is searched across the whole screen, not only inside the panel.
            dfTextureSprite rPortraitSprite = Unity.GetChildComponentRecursive<dfTextureSprite>(gameObject, inPortraitName);
            if (rPortraitSprite == null)
            {
                Log.ErrorOnce("Failed to find portrait: " + inPortraitName);
            }

            string fullText = string.Empty;

            CQuest rQuest = _QuestLibrary.GetQuest(inQuestID);
            if (rQuest == null)
            {
                questInfoLabel.Text = "Quest " + inQuestID + " not found!";
                headerLabel.Text = "????";
                rPortraitSprite.Texture = _UnknownPortraitText;
                return;
            }
            // Any state other than Active, completed included, blanks the info and hides the
            // identity.
            if (rQuest._State._State != EState.Active)
            {
                questInfoLabel.Text = string.Empty;
                headerLabel.Text = "????";
                rPortraitSprite.Texture = _UnknownPortraitText;
                return;
            }

            CStage rStage = rQuest.GetCurrentStage();
            // Set portrait depending on stage.
            if (rQuest._State._CurrentStageIndex == 0)
            {
				rPortraitSprite.Texture = _UnknownPortraitText;
            }
			
            if (rStage != null)
            {
                // Add in the tasks.
                foreach (CTask rTask in rStage._Tasks)
                {
                    string taskText = rTask.GetTitleLocalized(rQuest._ID, rStage._ID);
                    string taskClue = string.Empty;
                    // The location clue is appended only once uncovered and only if the task
                    // defines one.
                    if (rTask._State._HasUncoveredLocationClue && !string.IsNullOrEmpty(rTask._LocationClue))
                    {
                        taskClue = " (" + rTask.GetLocationClueLocalized(rQuest._ID, rStage._ID) + ")";
                    }

                    if (rTask._State._State == EState.Active)
                    {
                        fullText += "[sprite \"checkbox_quest\"] " + taskText + taskClue + "\n";
                    }
                    else if (rTask._State._State == EState.Completed)
                    {
                        fullText += "[sprite \"checkbox_quest_completed\"] " + taskText + taskClue + "\n";
                    }
                    else if (rTask._State._State == EState.Failed)
                    {
                        fullText += "[FAILED]" + taskText + taskClue + "\n";
                    }
                    else if(Globals.sCfg.GetBool("DEBUG.ShowHiddenQuestTasks",false))
                    {
                        fullText += "[hidden]" + rTask._ID + taskClue + "\n";
                    }
                }

                // Set the text.
                questInfoLabel.Text = fullText;
                // Markup must be enabled for the sprite tags in the task lines to render.
                questInfoLabel.ProcessMarkup = true;
            }
        }
        public void OnInventoryClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PM2SceneLogicMain.Get().ShowInventoryScreen();
        }

        /// <summary>
        /// Ignores controls without metadata or without a non-empty "vig" entry.
        /// </summary>
        public void OnVignetteBtnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            KarGuiControlMetadata rMeta = control.GetComponent<KarGuiControlMetadata>();
            if (rMeta == null) return;
            if(rMeta._Data.ContainsKey("vig") && !string.IsNullOrEmpty(rMeta._Data["vig"]))
            {
                PM2SceneLogicMain.Get().ShowVignette(rMeta._Data["vig"]);
            }
        }
    }
}
