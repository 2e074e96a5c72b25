/*
 * Tracks this game's achievements by combining event notifications with a periodic scan of game
 * state. The notify methods add to per-playthrough counters held in a serializable CState, which
 * SavePlaythruState and LoadPlaythruState move in and out of KarGameData; the two game-completion
 * notifications only raise flags. UpdateAchievementProgress refreshes cached references to the
 * player, inventory, scenario data, gameplay variables and quest manager, then gives each
 * achievement a progress value through the helper methods. The ending checks run once for each
 * completion notification, on the next progress update after it.
 */
using UnityEngine;
using Teldelin.Interactable;
using PM2.Achievements;
using K.Achievements;
using K;

namespace Teldelin
{
    /// <summary>
    /// Custom AchievementController for achievements to be aware of game state
    /// </summary>
    public class KarAchievementController : PM2AchievementController
    {

        //Cache References
        protected GameObject _Player;
        /// <summary>
        /// Refreshed at the start of every UpdateAchievementProgress call. The helpers below read
        /// these fields, so they only hold current values after that method has passed its null
        /// checks.
        /// </summary>
        protected PM2.Inventory.PM2InventoryHandler _PlayerInv;
        protected PM2.PM2GameData _GameData;
        protected CMultiVarContainer _GameVars;
        protected PM2.Quest.PM2QuestSystem _Questy;

        /// <summary>
        /// Raised by the completion notifications and consumed by the next
        /// UpdateAchievementProgress call, which clears it before running the ending checks.
        /// _EndgameIsSelfSacrifice is set only by the self-sacrifice notification.
        /// </summary>
        protected bool _NeedsEndgameUpdate;
        protected bool _EndgameIsSelfSacrifice;

        /// <summary>
        /// Per-playthrough counters, marked serializable so the whole object can be stored in
        /// KarGameData by SavePlaythruState.
        /// </summary>
        [System.Serializable]
        [SerializeAll]
        public class CState
        {
            public int _BoozePickedUp = 0;
            public int _CratesOpened = 0;
            public int _ToolsUsedCount = 0;
        }

        /// <summary>
        /// LoadPlaythruState replaces this reference with the saved object rather than copying
        /// values into it.
        /// </summary>
        protected CState _PlaythruState = new CState();


        public KarAchievementController()
        {

        }
        #region Custom Notify

        /// <summary>
        /// Counts booze pickups by a case-insensitive match against two item names; any other item
        /// is ignored here.
        /// </summary>
        public override void NotifyPlayerPickedUpItem(PM2.Inventory.PM2InvItemBase inItem)
        {
            if (!ShouldTrackAchievements())
                return;

            if (inItem.name.ToLower() == "item_booze" || inItem.name.ToLower() == "item_booze_lyska")
            {
                _PlaythruState._BoozePickedUp += 1;
            }
        }

        /// <summary>
        /// Every lockateer use counts toward the tools-used total, which blocks EndNoToolsUsed.
        /// Only uses whose lock type is Crates also count toward GameplayCrateLover.
        /// </summary>
        public void NotifyLockateerUnlocked(KarInvItemLockateer inLockateer, PM2.Interactable.PM2InteractableDoorLogic inTarget)
        {
            if (!ShouldTrackAchievements())
                return;

            _PlaythruState._ToolsUsedCount += 1;

            if (inLockateer._LockType == KarInvItemLockateer.EType.Crates)
            {
                _PlaythruState._CratesOpened += 1;
            }
        }

        /// <summary>
        /// A gearheart use counts only toward the tools-used total; the tool and target arguments
        /// are not read.
        /// </summary>
        public void NotifyGearheartUsed (KarInvItemGearheart inTool, KarInteractableGearboxLogic inTarget)
        {
            if (!ShouldTrackAchievements())
                return;

            _PlaythruState._ToolsUsedCount += 1;
        }

        /// <summary>
        /// Only raises the flag; the ending achievements are evaluated on the next
        /// UpdateAchievementProgress call.
        /// </summary>
        public void NotifyGameCompleted()
        {
            _NeedsEndgameUpdate = true;
        }
        public void NotifyGameCompletedSelfSacrifice()
        {
            _NeedsEndgameUpdate = true;
            _EndgameIsSelfSacrifice = true;
        }

        #endregion Custom Notify

        #region Playthru

        /// <summary>
        /// Stores the counters after the base save. If the game data has no KarGameData component,
        /// an error is logged once and the counters are not stored.
        /// </summary>
        public override void SavePlaythruState(PM2.PM2GameData inData)
        {
            base.SavePlaythruState(inData);

            var dataAsKar = inData.GetComponent<KarGameData>();
            if (dataAsKar == null)
            {
                Log.ErrorOnce("KarAchievementController: Cannot Save Because GameData doesn't have  KarGameData!");
                return;
            }

            dataAsKar._TeldelinAchievementState = _PlaythruState;
        }

        /// <summary>
        /// Mirror of SavePlaythruState. When the KarGameData component is missing, the current
        /// counters are kept unchanged.
        /// </summary>
        public override void LoadPlaythruState(PM2.PM2GameData inData)
        {
            base.LoadPlaythruState(inData);

            var dataAsKar = inData.GetComponent<KarGameData>();
            if (dataAsKar == null)
            {
                Log.ErrorOnce("KarAchievementController: Cannot Save Because GameData doesn't have  KarGameData!");
                return;
            }

            _PlaythruState = dataAsKar._TeldelinAchievementState;
        }

        #endregion Playthru


        /// <summary>
        /// Each early return skips every achievement below, including a pending endgame update.
        /// That update stays flagged until a later call gets past these checks.
        /// </summary>
        public override void UpdateAchievementProgress()
        {
            if (!ShouldTrackAchievements())
                return;

            _Player = PM2.PM2SceneLogicMain.GetPlayerGO();
            if (_Player == null)
                return;

            _PlayerInv = _Player.GetComponent<PM2.Inventory.PM2InventoryHandler>();
            if (_PlayerInv == null)
                return;
            _GameData = PM2.PM2GameController.GetScenarioData();
            if (_GameData == null)
                return;

            _GameVars = PM2.PM2SceneLogicMain.Get().GameplayVars();
            _Questy = PM2.PM2SceneLogicMain.Get().GetQuestManager();

            // ----Cargo Checklist---
            UpdatePickupMoney("PickupMoney10");
            // All three money achievements receive the same lifetime loot amount, and each
            // compares it against its own stored progress.
            UpdatePickupMoney("PickupMoney20");
            UpdatePickupMoney("PickupMoney30");
            // Both booze achievements share the pickup counter kept by NotifyPlayerPickedUpItem.
            UpdatePickupBooze("PickupBooze10");
            UpdatePickupBooze("PickupBooze20");
            // Item achievements are given progress whenever the inventory holds that item id at
            // the time of the update.
            UpdatePickupItem("PickupCamera", "item_camera0");
            UpdatePickupItem("PickupSlippers", "item_slippers");
            UpdatePickupItem("PickupGearheart", "item_gearheart0");
            UpdatePickupItem("PickupLockateer", "item_lockateer0");
            UpdatePickupItem("PickupVenticator", "item_venticator0");
            UpdatePickupItem("PickupDunabeBadge", "item_talkgizmo0");
            UpdatePickupItem("PickupPrybar", "item_prybar0");

            // ---- Downblock Records ----
            UpdateReadVigs("ReadVigs10", "background");
            // Vignettes are counted by category name, ignoring case.
            UpdateReadVigs("ReadNewspapers10", "newspaper");

            // A quest counts whether it ended in completion or in failure.
            UpdateQuestCompleted("QuestFavorBorovik", "FavorBorovik");
            UpdateQuestCompleted("QuestBoyelSmokes", "BoyelSmokes");
            UpdateQuestCompleted("QuestFixTheShip", "FixTheShip");
            UpdateQuestCompleted("QuestFreeThePrisoner", "FreeThePrisoner");

            // Needs the camera quest to be finished and the barman flag to be set; either one
            // alone gives no progress.
            var ach = GetUpdatableAchievement("QuestCameraBarman");
            if (ach != null)
            {
                if (_Questy.IsQuestCompletedOrFailed("TheCamera") && _GameVars.GetBool("Char.Barman.WasGivenCamera", false))
                    UpdateSingleProgress(ach, 1);
            }

            // ------ Dialogue Flags -------
            UpdateGameVarBool("ConvoPissOffBorovik", "Achievements.PissedOffBorovik", true);
            UpdateGameVarBool("ConvoCommonwealthDog", "Achievements.ToldPogromskiIsCommonwealthAgent", true);
            UpdateGameVarBool("ConvoKindEar", "Achievements.ListenedToTeldelinsProblems", true);

            // Requires all three media flags; a flag that was never set reads as false.
            ach = GetUpdatableAchievement("ConvoTatteltale");
            if (ach != null)
            {
                // I just tell you these things \_(o.O)_/
                if (_GameVars.GetBool("Quest.MediaMogul.ToldAboutExplosives", false)
                && _GameVars.GetBool("Quest.MediaMogul.ToldStowaway", false)
                && _GameVars.GetBool("Quest.MediaMogul.ToldShipIsRising", false))
                    UpdateSingleProgress(ach, 1);
            }

            // ----- Investigation -------
            UpdateInvestigation("Investigation10");
            // All three investigation tiers get the same 0 to 4 count from UpdateInvestigation.
            UpdateInvestigation("Investigation20");
            UpdateInvestigation("Investigation30");

            UpdateGameVarBool("PlotYouAreSaboteur", "Story.SuspectIsPlayer", true);
            UpdateGameVarBool("PlotConfessToSabotage", "Story.PlayerConfessed", true);
            // Progress is given only when both story flags are true in the same update.
            UpdateGameVarAllTrue("PlotConfessToSabotageTriedFixShip", new string[] { "Story.PlayerConfessed", "Story.ShipFixWasAttempted" });

            // Story.SuspectChosen holds one value, so at most one of these four matches in a given
            // update. The match ignores case.
            UpdateGameVarString("PlotBlameBorovik", "Story.SuspectChosen", "borovik");
            UpdateGameVarString("PlotBlamePogromski", "Story.SuspectChosen", "pogromski");
            UpdateGameVarString("PlotBlameTeldelin", "Story.SuspectChosen", "teldelin");
            UpdateGameVarString("PlotBlameBoyel", "Story.SuspectChosen", "msboyel");

            UpdateGameVarBool("PlotAlignWithSinclair", "Story.AlignedWithSinclair", true);
            UpdateGameVarBool("PlotAlignWithRadio", "Story.AlignedWithRadio", true);
            // Unlocks when TrustedRadio is set to false, not while the choice is still to be made.
            UpdateGameVarBool("PlotDisalignWithRadio", "Story.TrustedRadio", false);

            // -------- Gameplay ------------
            ach = GetUpdatableAchievement("GameplayCrateLover");
            if (ach != null)
            {
                UpdateSingleProgress(ach, _PlaythruState._CratesOpened);
            }
            // Read here rather than inside the ending block because the EndNeverDrank check below
            // also uses it.
            var drinks = PM2.PM2SceneLogicMain.Get().GetDrunkCharactersCount();
            ach = GetUpdatableAchievement("GameplayDrink10");
            if (ach != null)
            {
                UpdateSingleProgress(ach, drinks);
            }
            ach = GetUpdatableAchievement("GameplayDrink20");
            if (ach != null)
            {
                UpdateSingleProgress(ach, drinks);
            }
            UpdateGameVarBool("GameplayGoOutsideShip", "Achievements.WentOutsideShipBeforeFinale", true);

            // ---------- Progression --------------
            ach = GetUpdatableAchievement("ProgressGetToDeckA");
            if (ach != null)
            {
                // Progress is given while the current scene name begins with decka, ignoring case.
                if (PM2.PM2GameController.Get().GetCurrentSceneName().ToLower().StartsWith("decka"))
                    UpdateSingleProgress(ach, 1);
            }

            // ---------- Ending/New Game+ -----------
            if (_NeedsEndgameUpdate)
            {
                // Clear flag right away
                _NeedsEndgameUpdate = false;

                // PlayerPrefs keeps the GUID from the first completion across playthroughs. On the
                // very first completion the GUID is stored now and equals the current one, which
                // keeps EndCompetionCount20 from unlocking on that completion.
                string firstCompleteGUID;
                if (!PlayerPrefs.HasKey("KarAchievementFirstCompleteGUID"))
                {
                    PlayerPrefs.SetString("KarAchievementFirstCompleteGUID", _GameData._PlayerGUID);
                    PlayerPrefs.Save();
                    firstCompleteGUID = _GameData._PlayerGUID; // Pretend this GUID is the first GUID
                }
                else
                {
                    firstCompleteGUID = PlayerPrefs.GetString("KarAchievementFirstCompleteGUID");
                }


                ach = GetUpdatableAchievement("EndNoToolsUsed");
                if (ach != null)
                {
                    if (_PlaythruState._ToolsUsedCount == 0)
                        UpdateSingleProgress(ach, 1);
                }
                ach = GetUpdatableAchievement("EndNeverSuspicious");
                if (ach != null)
                {
                    // Any suspicion above zero at any point in the game blocks this achievement.
                    if (PM2.PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionHighestEver() <= 0)
                        UpdateSingleProgress(ach, 1);
                }
                ach = GetUpdatableAchievement("EndNeverCaught");
                if (ach != null)
                {
                    if (!_GameData.HasPlayerEverBeenCaughtEvenIfBribed())
                        UpdateSingleProgress(ach, 1);
                }
                ach = GetUpdatableAchievement("EndSelfSacrifice");
                if (ach != null)
                {
                    if (_EndgameIsSelfSacrifice)
                        UpdateSingleProgress(ach, 1);
                }

                ach = GetUpdatableAchievement("EndNeverDrank");
                if (ach != null)
                {
                    if (drinks <= 0)
                        UpdateSingleProgress(ach, 1);
                }

                ach = GetUpdatableAchievement("EndCompetionSpeed10");
                if (ach != null)
                {
                    // The threshold is 60 x 60 = 3600 units of _GameTime or less. The next check
                    // needs 60 x 60 x 5 = 18000 or more.
                    if (_GameData._GameTime <= (60.0f * 60.0f) )
                        UpdateSingleProgress(ach, 1);
                }
                ach = GetUpdatableAchievement("EndCompetionSpeed20");
                if (ach != null)
                {
                    if (_GameData._GameTime >= (60.0f * 60.0f * 5.0f))
                        UpdateSingleProgress(ach, 1);
                }
                ach = GetUpdatableAchievement("EndCompetionCount10");
                // Read before this completion's progress is applied, so it is true only if
                // EndCompetionCount10 was already unlocked by an earlier completion. Example: the
                // first finish unlocks Count10 while this flag is still false; a later finish sees
                // it as true.
                var compOneUnlocked = false;
                if (ach != null)
                {
                    compOneUnlocked = ach.Unlocked;
                    UpdateSingleProgress(ach, 1);
                }

                ach = GetUpdatableAchievement("EndCompetionCount20");
                if (ach != null)
                {
                    // Also requires the current player GUID to differ from the stored
                    // first-completion GUID.
                    if(compOneUnlocked && firstCompleteGUID != _GameData._PlayerGUID)
                        UpdateSingleProgress(ach, 1);
                }

            }
        }

        #region Teldelin Specific Helpers

        // Common Logic for updating achievement progress (for achievements with a threshold progress, eg: "collect x items")
        protected void UpdateSingleProgress(CAchievement inAchievement, int inProgress)
        {
            // Progress only ever rises. With stored progress 3, an input of 2 or 3 does nothing,
            // while 5 calls SetProgress(5). Its result chooses between the unlocked and the
            // progressed callback.
            if(inProgress > inAchievement.GetProgress())
            {
                if (inAchievement.SetProgress(inProgress))
                {
                    InternalAchievementUnlocked(inAchievement);
                }
                else
                {
                    InternalAchievementProgressed(inAchievement);
                }
            }
        }

        // Teldelin has few investigation items, hard code the calculation
        protected void UpdateInvestigation(string inID)
        {
            // Counts four fixed vignettes at one point each, so progress ranges from 0 to 4.
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                var investigationCount = 0;
                investigationCount += PM2.PM2SceneLogicMain.Get().HasPlayerViewedVignette("vig_pcargo_borovik_thecargo")?1:0;
                investigationCount += PM2.PM2SceneLogicMain.Get().HasPlayerViewedVignette("vig_boyel_passport0")?1:0;
                investigationCount += PM2.PM2SceneLogicMain.Get().HasPlayerViewedVignette("vig_pcargo_pogromski_thecargo")?1:0;
                investigationCount += PM2.PM2SceneLogicMain.Get().HasPlayerViewedVignette("vig_pcargo_teldelin_thecargo")?1:0;
                UpdateSingleProgress(ach, investigationCount);
            }
        }

        protected void UpdateReadVigs(string inID, string inVigCategory)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                var listVigs = _GameData.GetViewedVignettePrefabs();
                int readCount = 0;
                
                // A null or empty category counts every viewed vignette.
                if(string.IsNullOrEmpty(inVigCategory))
                {
                    readCount = listVigs.Count;
                }
                else
                {
                    for (int i = 0; i < listVigs.Count; i++) {
                        PM2.Vignette.PM2VignetteObject vig = listVigs[i];
                        if (vig._Category.ToLower() == inVigCategory.ToLower())
                        {
                            readCount++;
                        }
                    }
                }

                UpdateSingleProgress(ach, readCount);
            }
        }

        protected void UpdateQuestCompleted(string inID, string inQuestID)
        {
            var ach = GetUpdatableAchievement(inID);
            if(ach != null)
            {
                if (_Questy.IsQuestCompletedOrFailed(inQuestID))
                    UpdateSingleProgress(ach, 1);
            }
        }

        /// <summary>
        /// inVal lets an achievement unlock on a flag being false as well as on it being true.
        /// </summary>
        protected void UpdateGameVarBool(string inID, string inGV, bool inVal = true)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                // An unset var reads as the opposite of inVal, so it never matches.
                if(_GameVars.GetBool(inGV, !inVal) == inVal)
                    UpdateSingleProgress(ach, 1);
            }
        }

        protected void UpdateGameVarAllTrue(string inID, string[] inGV)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                // Stops at the first flag that is false or unset; an empty list gives progress
                // straight away.
                foreach (var gv in inGV)
                {
                    if(!_GameVars.GetBool(gv, false))
                    {
                        return;
                    }
                }

                UpdateSingleProgress(ach, 1);
            }
        }

        /// <summary>
        /// Passes the integer variable straight through as progress, using inDefault when the
        /// variable is unset.
        /// </summary>
        protected void UpdateGameVarInt(string inID, string inGV, int inDefault = 0)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                UpdateSingleProgress(ach, _GameVars.GetInt(inGV, inDefault));
            }
        }

        protected void UpdateGameVarString(string inID, string inGV, string inVal)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                // An unset variable reads as an empty string before the case-insensitive
                // comparison.
                if(_GameVars.GetStr(inGV, string.Empty).ToLower() == inVal.ToLower())
                    UpdateSingleProgress(ach, 1);
            }
        }

        protected void UpdatePickupMoney(string inID)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                // A lifetime amount kept by the inventory handler, not a count kept by this class.
                var amt = _PlayerInv._LootAmountLifetime;
                UpdateSingleProgress(ach, amt);
            }
        }

        protected void UpdatePickupBooze(string inID)
        {
            var ach = GetUpdatableAchievement(inID);
            if (ach != null)
            {
                UpdateSingleProgress(ach, _PlaythruState._BoozePickedUp);
            }
        }

        protected void UpdatePickupItem(string inID, string inItemID)
        {
            var ach = GetUpdatableAchievement(inID);
            if(ach != null)
            {
                // Calls SetProgress(1) directly instead of going through UpdateSingleProgress, so
                // it does not compare against the stored progress first.
                if(_PlayerInv.HasItemOfID(inItemID))
                {
                    if (ach.SetProgress(1))
                    {
                        InternalAchievementUnlocked(ach);
                    }
                    else
                    {
                        InternalAchievementProgressed(ach);
                    }
                }
            }
        }

        #endregion Teldelin Specific Helpers

    }
}
