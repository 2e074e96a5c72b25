/*
 * Tracks achievement state, announces unlocks one at a time during gameplay, and keeps unlock
 * state either in PlayerPrefs or on Steam, depending on IsUsingSteam. Subclasses advance
 * achievements in UpdateAchievementProgress or NotifyPlayerPickedUpItem, fetch candidates through
 * GetUpdatableAchievement, and report through InternalAchievementUnlocked or
 * InternalAchievementProgressed. Those calls queue notifications and push values to Steam. Update
 * then drains the queue with a game-time delay between entries. Steam writes do nothing until the
 * stats-received callback sets _SteamReady. Per-playthrough state is copied to and from
 * PM2GameData separately from the persistent unlock flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using Steamworks;
using PM2;
using K;
using PM2.Inventory;
using K.Achievements;

namespace PM2.Achievements
{
	public class PM2AchievementController : MonoBehaviour
	{
		public PM2AchievementController()
		{
		}

		public CStrAchievementMap _Achievements;
		/// <summary>
		/// Game time after which the next queued unlock may be announced; starting at zero lets the
		/// first one show on the first eligible frame.
		/// </summary>
		protected float _NextUnlockGameTime = 0.0f;
		public float _MultiUnlockDelay = 5.0f;
		public AudioClip _SfxUnlocked;
		public bool _SaveAchievementsOnDestroy = true;
		public bool Steam_ClearAchievements = false;

		/// <summary>
		/// Unlocks waiting to be announced, in FIFO order; Update removes one entry per
		/// announcement.
		/// </summary>
		protected List<CAchievement> _PendingUnlockedAchievements = new List<CAchievement>();

		public delegate void HandleAchievementUnlockedDelegate(CAchievement inAchievement);
		public event HandleAchievementUnlockedDelegate HandleAchievementUnlocked;

		public delegate void HandleAchievementProgressedDelegate(CAchievement inAchievement);
		public event HandleAchievementProgressedDelegate HandleAchievementProgressed;
		
		public bool _ShouldPlaySfx = true;

		[Header("Steam")]
		public bool _UseSteam = true;
		protected bool _SteamReady = false;
		protected AppId_t _SteamAPPID;

		protected Callback<UserStatsReceived_t>   Steam_m_UserStatsReceived;
		protected Callback<UserStatsStored_t>   Steam_m_UserStatsStored;
		protected Callback<UserAchievementStored_t>   Steam_m_UserAchievementStored;
		protected Callback<UserStatsUnloaded_t>   Steam_m_UserStatsUnloaded;
		private CallResult<UserStatsReceived_t> Steam_UserStatsReceived;


		/// <summary>
		/// Cheating blocks tracking only outside the editor; demo builds and a false config flag
		/// block it everywhere.
		/// </summary>
		public bool ShouldTrackAchievements()
		{
			if (PM2GameController.HasScenarioData() && PM2GameController.GetScenarioData()._HasCheated)
				if (!UnityEngine.Application.isEditor)
					return false;
			if (PM2GameController.Get().IsDemoBuild())
				return false;
			return Globals.sCfg.GetBool("ACHIEVEMENTS.Enabled", true);
		}

		public bool IsUnlocked(string inID)
		{
			// Unknown IDs count as locked rather than throwing.
			return _Achievements.ContainsKey(inID) && _Achievements[inID].Unlocked;
		}

		public int GetProgress(string inID)
		{
			return _Achievements.ContainsKey(inID) ? _Achievements[inID].GetProgress() : 0;
		}

		public bool ShouldShowProgressUpdates(string inID)
		{
			if (_Achievements.ContainsKey(inID))
				return ShouldShowProgressUpdates(_Achievements[inID]);
			return false;
		}

		/// <summary>
		/// A progress display can be gated on another achievement being unlocked. An empty gate, or
		/// a gate ID missing from the map, shows progress anyway; the missing case also logs once.
		/// </summary>
		public bool ShouldShowProgressUpdates(CAchievement inAchievement)
		{
			string showProgressIfUnlockedID = inAchievement._ShowProgressIfUnlockedID;
			if (String.IsNullOrEmpty(showProgressIfUnlockedID))
				return true;
			if (!_Achievements.ContainsKey(showProgressIfUnlockedID))
			{
				Log.ErrorOnce("Achievement " + inAchievement._ID + " has invalid _ShowProgressIfUnlockedID: " + showProgressIfUnlockedID);
				return true;
			}
			return _Achievements[showProgressIfUnlockedID].Unlocked;
		}

		/// <summary>
		/// Builds a new key-to-State map on each call, so the saved data never shares the
		/// dictionary with _Achievements.
		/// </summary>
		virtual public void SavePlaythruState(PM2.PM2GameData inData)
		{
			CStrAchievementStateMap tmp = new CStrAchievementStateMap();
			for (var i = 0; i < _Achievements.Count; ++i)
			{
				tmp.Add(_Achievements.KeyValuePairs[i].Key, _Achievements.KeyValuePairs[i].Value.State);
			}
			inData._AchievementState = tmp;
		}

		/// <summary>
		/// Only keys found in the saved data are overwritten; achievements added after the save
		/// keep their current State.
		/// </summary>
		virtual public void LoadPlaythruState(PM2.PM2GameData inData)
		{
			for (var i = 0; i < _Achievements.Count; ++i)
			{
				var key = _Achievements.KeyValuePairs[i].Key;
				if (inData._AchievementState.ContainsKey(key))
					_Achievements.KeyValuePairs[i].Value.State = inData._AchievementState[key];
			}
		}

		#region Persistent

		const string PREF_KEY_NAME = "RalletraAchievementPersistent";

		/// <summary>
		/// The stored format is one "KEY_unlocked=0|1;" entry per achievement, using map keys, not
		/// the uppercased _ID. For example, A unlocked and B locked gives
		/// "A_unlocked=1;B_unlocked=0;". With Steam active, nothing is written, because Steam holds
		/// unlock state.
		/// </summary>
		public void SavePersistentAchievementState()
		{
			Log.MsgVerbose("RalletraAchievementController: Saving Persistent State...");

			if (IsUsingSteam())
				return;

			try
			{
				string tmp = string.Empty;
				for (var i = 0; i < _Achievements.KeyValuePairs.Count; ++i)
				{
					var key = _Achievements.KeyValuePairs[i].Key;
					var achievement = _Achievements.KeyValuePairs[i].Value;
					tmp = tmp + key + "_unlocked" + "=" + (achievement.Unlocked ? "1" : "0") + ";";
				}

				PlayerPrefs.SetString(PREF_KEY_NAME, tmp);
				PlayerPrefs.Save();
			}
			catch (PlayerPrefsException e)
			{
				Log.Error("RalletraAchievementController: Saving Persistent Achievement State threw exception:" + e.ToString());
			}
			catch (System.Exception e)
			{
				Log.Error("RalletraAchievementController: Saving Persistent Achievement State threw exception:" + e.ToString());
			}
		}

		/// <summary>
		/// Parsing skips empty segments, segments without exactly one '=', and unknown keys. Flags
		/// are ORed into the current state, so loading can unlock but never relock. "1" and
		/// case-insensitive "true" both count as unlocked.
		/// </summary>
		public void LoadPersistentAchievementState()
		{
			Log.MsgVerbose("RalletraAchievementController: Loading Persistent State...");

			if (IsUsingSteam())
				return;

			try
			{
				if (!PlayerPrefs.HasKey(PREF_KEY_NAME))
				{
					Log.MsgVerbose("> None Saved!");
					return;
				}

				var pref = PlayerPrefs.GetString(PREF_KEY_NAME);
				if (string.IsNullOrEmpty(pref))
					return;
			
				var prefs = pref.Split(';');

				for (int i = 0; i < prefs.Length; i++)
				{
					if (prefs[i].Length > 0)
					{
						var tmp = prefs[i].Split('=');
						if (tmp.Length == 2)
						{
							if (tmp[0].EndsWith("_unlocked"))
							{
								var key = tmp[0].Substring(0, tmp[0].Length - "_unlocked".Length);
								if (_Achievements.ContainsKey(key))
									_Achievements[key].Unlocked = (_Achievements[key].Unlocked || tmp[1] == "1" || tmp[1].ToLower() == "true");
							}
						}
					}
				}
			}
			catch (PlayerPrefsException e)
			{
				Log.Error("RalletraAchievementController: Loading Persistent Achievement State threw exception:" + e.ToString());
			}
			catch (System.Exception e)
			{
				Log.Error("RalletraAchievementController: Loading Persistent Achievement State threw exception:" + e.ToString());
			}
		}

		/// <summary>
		/// Under Steam, this clears the Steam achievements instead, which does nothing until Steam
		/// stats have been received.
		/// </summary>
		public void ClearPersistentAchievementState()
		{
			Log.MsgVerbose("RalletraAchievementController: Clearing Persistent State...");

			if (IsUsingSteam())
			{
				Steam_ClearAllAchievements();
				return;
			}
			
			try
			{
				PlayerPrefs.DeleteKey(PREF_KEY_NAME);
				PlayerPrefs.Save();
			}
			catch (PlayerPrefsException e)
			{
				Log.Error("RalletraAchievementController: Clearing Persistent Achievement State threw exception:" + e.ToString());
			}
			catch (System.Exception e)
			{
				Log.Error("RalletraAchievementController: Clearing Persistent Achievement State threw exception:" + e.ToString());
			}
		}
		
		#endregion

		/// <summary>
		/// IDs are derived from the map keys in upper case, and Steam calls use these IDs.
		/// Steam_Start must run before the load, because it can switch _UseSteam off in demo
		/// builds, and that decides whether PlayerPrefs are read.
		/// </summary>
		virtual public void Start()
		{
			// uppercase IDs
			for (var i = 0; i < _Achievements.KeyValuePairs.Count; ++i)
				_Achievements.KeyValuePairs[i].Value._ID = _Achievements.KeyValuePairs[i].Key.ToUpper();

			Steam_Start();

			LoadPersistentAchievementState();
		}

		virtual public void OnDestroy()
		{
			if (_SaveAchievementsOnDestroy)
				SavePersistentAchievementState();
		}

		virtual public void Update()
		{
			// Progress and announcements pause while gameplay is not ready or paused, during
			// conversations and vignettes, and when tracking is disabled.
			if (!PM2GameController.IsGameplayReady() ||
				!PM2SceneLogicMain.Exists() || 
				!PM2SceneLogicMain.Get().ShouldGameplayUpdate() || 
				PM2SceneLogicMain.Get().GetConvoManager().IsConversing() ||
				PM2SceneLogicMain.Get().IsVignetteShowing() ||
				!ShouldTrackAchievements())
				return;
			
			UpdateAchievementProgress();
			
			if (_PendingUnlockedAchievements.Count > 0)
			{
				// At most one unlock is announced per call. After each announcement the next is
				// held for _MultiUnlockDelay seconds of game time. For example, two unlocks queued
				// at time 10 show at about 10 and 15.
				if (PM2SceneLogicMain.Get().GetGameTime() > _NextUnlockGameTime)
				{
					var achievement = _PendingUnlockedAchievements[0];

					if (HandleAchievementUnlocked != null)
						HandleAchievementUnlocked(achievement);

					if (PM2GameController.GetAudioMan() && _ShouldPlaySfx && _SfxUnlocked)
					{
						if (Globals.sCfg.GetBool("ACHIEVEMENTS.ShowUnlockedNotifications", true))
						{
							if (!PM2SceneLogicMain.Exists() || PM2SceneLogicMain.Get()._ShouldPlayAchievementUnlockedSFX)
								PM2GameController.GetAudioMan().PlaySfx2D(_SfxUnlocked, 1.0f, 1.0f);
						}
					}

					if (PM2SceneLogicMain.Exists())
						K.Log.Msg("Achievement Unlocked: " + achievement._Title);
					
					_PendingUnlockedAchievements.RemoveAt(0);
					_NextUnlockGameTime = PM2SceneLogicMain.Get().GetGameTime() + _MultiUnlockDelay;
				}
			}
		}

		/// <summary>
		/// Hook for subclasses to poll game state and advance achievements on every eligible frame.
		/// </summary>
		virtual public void UpdateAchievementProgress()
		{
		}

		/// <summary>
		/// Queues the unlock for announcement. On Steam, an achievement tied to a stat sends its
		/// progress value; otherwise the achievement itself is set by ID.
		/// </summary>
		virtual protected void InternalAchievementUnlocked(CAchievement inAchievement)
		{
			_PendingUnlockedAchievements.Add(inAchievement);
			
			if (IsUsingSteam())
			{
				if (inAchievement.IsSteamStatTracked())
				{
					Steam_SetStat(inAchievement._SteamStat, inAchievement.GetProgress());
				}
				else
				{
					Steam_SetAchievement(inAchievement._ID);
				}
			}
		}

		/// <summary>
		/// Only stat-tracked achievements send progress to Steam; the others reach Steam only when
		/// they unlock.
		/// </summary>
		virtual protected void InternalAchievementProgressed(CAchievement inAchievement)
		{
			if (HandleAchievementProgressed != null)
				HandleAchievementProgressed(inAchievement);
			
			if (IsUsingSteam() && inAchievement.IsSteamStatTracked())
			{
				Steam_SetStat(inAchievement._SteamStat, inAchievement.GetProgress());
			}
		}

		virtual public void NotifyPlayerPickedUpItem(PM2InvItemBase inItem)
		{
		}

		/// <summary>
		/// Returns null for an achievement that is already unlocked or an ID that is not in the
		/// map; only the missing ID is logged, once.
		/// </summary>
		protected CAchievement GetUpdatableAchievement(string inID)
		{
			if (_Achievements.ContainsKey(inID))
			{
				var achievement = _Achievements[inID];
				if (!achievement.Unlocked)
				{
					return achievement;
				}
			}
			else
				Log.ErrorOnce("KAchievements: GetUpdatableAchievement got invalid ID: " + inID);
			return null;
		}

		#region Steam
		
		/// <summary>
		/// This check does not test whether Steam has initialised or received stats; Steam writes
		/// rely on _SteamReady for that.
		/// </summary>
		public bool IsUsingSteam()
		{
			return _UseSteam && Globals.sCfg.GetBool("ACHIEVEMENTS.UseSteam", true);
		}
		
		protected void Steam_Start()
		{
			// Demo builds turn _UseSteam off for good, so IsUsingSteam stays false and PlayerPrefs
			// persistence is used.
			if (PM2GameController.Exists() && PM2GameController.Get().IsDemoBuild())
			{
				Log.Msg("STEAM ACHIEVEMENTS: Disabling in Demo!");
				_UseSteam = false;
				return;
			}

			if (_UseSteam && Globals.sCfg.GetBool("ACHIEVEMENTS.UseSteam", true) && SteamManager.Initialized)
			{
                _SteamAPPID = SteamUtils.GetAppID();

				// Without a logged-on user, no callbacks are registered, so _SteamReady stays
				// false and every Steam write is skipped.
				if (!SteamUser.BLoggedOn())
				{
					Debug.LogError("STEAM ACHIEVEMENTS: User not logged on!");
					return;
				}

				Steam_m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(Steam_OnUserStatsReceived);
				Steam_m_UserStatsStored = Callback<UserStatsStored_t>.Create(Steam_OnUserStatsStored);
				Steam_m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(Steam_OnUserAchievementStored);
				Steam_m_UserStatsUnloaded = Callback<UserStatsUnloaded_t>.Create(Steam_OnUserStatsUnloaded);
				Steam_UserStatsReceived = CallResult<UserStatsReceived_t>.Create(Steam_OnUserStatsReceived);
				
				string name = SteamFriends.GetPersonaName();
				
				// Stats arrive asynchronously in Steam_OnUserStatsReceived; nothing is readable or
				// writable until then.
				bool retVal = SteamUserStats.RequestCurrentStats();
				
				Log.Msg("STEAM ACHIEVEMENTS: Ready with Steam UserName: " + name + " and Stat Request: " + retVal.ToString());
			}
		}

		/// <summary>
		/// Each write is followed by StoreStats, so every unlock is committed to Steam at once.
		/// </summary>
		protected void Steam_SetAchievement(string inID)
		{
			if (!_SteamReady)
				return;
			
			var retVal = SteamUserStats.SetAchievement(inID);
			retVal = SteamUserStats.StoreStats();
			Log.MsgVerbose("STEAM ACHIEVEMENT: SetAchievement(\"" + inID + "\") - " + retVal);
		}

		protected void Steam_ClearAchievement(string inID)
		{
			if (!_SteamReady)
				return;
			
			var retVal = SteamUserStats.ClearAchievement(inID);
			retVal = SteamUserStats.StoreStats();
			Log.MsgVerbose("STEAM ACHIEVEMENT: ClearAchievement(\"" + inID + "\") - " + retVal);
		}
		
		/// <summary>
		/// Also resets the local Unlocked flags, so the in-game state matches Steam after a single
		/// StoreStats.
		/// </summary>
		protected void Steam_ClearAllAchievements()
		{
			if (!_SteamReady)
				return;
			
			string resultStr = "STEAM ACHIEVEMENT: Clearing all!";
			
			for (int i = 0; i < _Achievements.KeyValuePairs.Count; i++)
			{
				var achievement = _Achievements.KeyValuePairs[i].Value;
				var id = achievement._ID;
				
				bool result = false;
				SteamUserStats.GetAchievement(id, out result);
				resultStr += "\n> " + id + " = " + result;
				achievement.Unlocked = false;
				
				SteamUserStats.ClearAchievement(id);
			}
			
			bool stored = SteamUserStats.StoreStats();
			
			Log.MsgVerbose(resultStr);
			Log.MsgVerbose("STEAM ACHIEVEMENT: Achievements Cleared! Stored: " + stored);
		}

		protected void Steam_SetStat(string inID, int inVal)
		{
			if (!_SteamReady)
				return;

			var retVal = SteamUserStats.SetStat(inID, inVal);
			retVal = SteamUserStats.StoreStats();
			Log.MsgVerbose("STEAM ACHIEVEMENT: Steam_SetStat(\"" + inID + "\") to " + inVal + " - " + retVal);
		}

		/// <summary>
		/// Steam's unlock flags replace local ones unless a clear is requested by the field or
		/// config. Stat-backed progress is restored with SetProgressNoUnlock, so restoring it
		/// raises no unlock events.
		/// </summary>
		private void Steam_OnUserStatsReceived(UserStatsReceived_t pCallback)
		{
			Log.MsgVerbose("[" + UserStatsReceived_t.k_iCallback + " - UserStatsReceived] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult + " -- " + pCallback.m_steamIDUser);
			if (pCallback.m_nGameID != _SteamAPPID.m_AppId || pCallback.m_eResult != EResult.k_EResultOK)
			{
				Log.Error("STEAM ACHIEVEMENT: Steam_OnUserStatsReceived() Wrong APP ID(" + pCallback.m_nGameID + ") or Result (" + pCallback.m_eResult + ") with user " + pCallback.m_steamIDUser);
				return;
			}
			
			_SteamReady = true;

			bool clear = (Steam_ClearAchievements || Globals.sCfg.GetBool("ACHIEVEMENTS.ClearSteamAchievements", false));
			string resultStr = "STEAM ACHIEVEMENT: Retrieved State:";
			
			for (int i = 0; i < _Achievements.KeyValuePairs.Count; i++)
			{
				bool result = false;
				var achievement = _Achievements.KeyValuePairs[i].Value;
				var id = achievement._ID;
				SteamUserStats.GetAchievement(id, out result);
				resultStr += "\n> " + id + " = " + result;

				// When clearing, local flags are left as they are here, because
				// Steam_ClearAllAchievements resets them below.
				if (!clear)
					achievement.Unlocked = result;
				
				int tmp;
				if (!string.IsNullOrEmpty(achievement._SteamStat))
				{
					SteamUserStats.GetStat(achievement._SteamStat, out tmp);
					
					achievement.SetProgressNoUnlock(tmp);
				}
			}

			Log.MsgVerbose(resultStr);

			if (clear)
			{
				Log.Msg("STEAM ACHIEVEMENT: Config telling us to clear all achievements!");
				Steam_ClearAllAchievements();
			}
		}

		/// <summary>
		/// Call-result form of the stats-received notification; it only validates and logs the
		/// response, without setting _SteamReady.
		/// </summary>
		private void Steam_OnUserStatsReceived(UserStatsReceived_t pCallback, bool bIOFailure)
		{
			Log.MsgVerbose("STEAM ACHIEVEMENT: [" + UserStatsStored_t.k_iCallback + " - UserStatsReceived [Second] ] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult + " -- " + pCallback.m_steamIDUser);
			if (pCallback.m_nGameID != _SteamAPPID.m_AppId || pCallback.m_eResult != EResult.k_EResultOK)
			{
				Log.Error("STEAM ACHIEVEMENT: Steam_OnUserStatsReceived() [second] Wrong APP ID(" + pCallback.m_nGameID + ") or Result (" + pCallback.m_eResult + ") with user " + pCallback.m_steamIDUser);
				return;
			}
		}

		private void Steam_OnUserStatsStored(UserStatsStored_t pCallback)
		{
			Log.MsgVerbose("STEAM ACHIEVEMENT: [" + UserStatsStored_t.k_iCallback + " - UserStatsStored] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult);
			if (pCallback.m_nGameID != _SteamAPPID.m_AppId || pCallback.m_eResult != EResult.k_EResultOK)
			{
				Log.Error("STEAM ACHIEVEMENT: Steam_OnUserStatsStored() Wrong APP ID(" + pCallback.m_nGameID + ") or Result (" + pCallback.m_eResult + ")");
				return;
			}
		}

		private void Steam_OnUserAchievementStored(UserAchievementStored_t pCallback)
		{
			Log.MsgVerbose("STEAM ACHIEVEMENT: [" + UserAchievementStored_t.k_iCallback + " - UserAchievementStored] - " + pCallback.m_nGameID + " -- " + pCallback.m_bGroupAchievement + " -- " + pCallback.m_rgchAchievementName + " -- " + pCallback.m_nCurProgress + " -- " + pCallback.m_nMaxProgress);
			if (pCallback.m_nGameID != _SteamAPPID.m_AppId)
			{
				Log.Error("STEAM ACHIEVEMENT: Steam_OnUserAchievementStored() Wrong APP ID(" + pCallback.m_nGameID + ") ");
				return;
			}
		}

		private void Steam_OnUserStatsUnloaded(UserStatsUnloaded_t pCallback)
		{
			Log.MsgVerbose("STEAM ACHIEVEMENT:[" + UserStatsUnloaded_t.k_iCallback + " - UserStatsUnloaded] - " + pCallback.m_steamIDUser);
		}
		#endregion
	}
}
