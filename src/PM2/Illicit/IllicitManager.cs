/*
 * Keeps the player's suspicion in the scenario data. SetPlayerSuspicionLevel clamps it to
 * 0.._PlayerSuspicionLevelMax, tracks the highest value reached and tells an open conversation
 * screen how much it changed. Trespassing and lock-picking reports go through Confront, which
 * checks the spotter's profile and sight, marks the spotter so it reports once, raises suspicion
 * and, if the spotter's conversation has the matching entry point, puts its NPC brain into an
 * approach state. PM2ConvoSystem.EndConvo clears that mark. Stealing reports only raise suspicion.
 * The scenario data also holds the counters for caught trespassing and guard chases.
 */
using System.Collections.Generic;
using UnityEngine;
using K;
using PM2.AI;
using PM2.AI.State;
using PM2.Char;

namespace PM2.Illicit
{
	// The player's suspicion (kept in the game data, so it lasts the whole playthrough), the trespassing zone the
	// player is in, and the reports of NPCs who see the player stealing, picking locks or trespassing: each
	// raises suspicion, and a character who can report it walks up to confront the player.
	public class IllicitManager : MonoBehaviour
	{
		/// <summary>
		/// These are entry points in the spotter's conversation; Confront starts an approach only
		/// when the conversation has the one it was given.
		/// </summary>
		public static string sConvoEntryTrespassing = "Trespassing";
		public static string sConvoEntryPicklocking = "Picklocking";

		public int _PlayerSuspicionLevelMax = 100;
		public int _SuspicionForStealing = 20;
		public int _SuspicionForPicklocking = 15;
		public int _SuspicionForTrespassing = 10;

		/// <summary>
		/// Null while the player is in no zone. The zone entered last is the one held, and leaving
		/// a zone clears this only if that zone is still the one held.
		/// </summary>
		public PM2AreaTriggerTrespassZone PlayerTrespassingZone;

		/// <summary>
		/// Lets a guard that reports starting a chase twice, with no end in between, count once in
		/// _GuardChaseCount.
		/// </summary>
		protected HashSet<PM2AIBrainGuard> _ChasingGuards = new HashSet<PM2AIBrainGuard>();

		public int GetPlayerSuspicionLevel() { return PM2GameController.GetScenarioData()._PlayerSuspicionLevel; }
		public int GetPlayerSuspicionLevelMax() { return _PlayerSuspicionLevelMax; }
		public int GetPlayerSuspicionHighestEver() { return PM2GameController.GetScenarioData()._PlayerSuspicionHighestEver; }

		public void AddPlayerSuspicionLevel(int inAmount)
		{
			SetPlayerSuspicionLevel(GetPlayerSuspicionLevel() + inAmount);
		}

		public void SetPlayerSuspicionLevel(int inLevel)
		{
			PM2GameData data = PM2GameController.GetScenarioData();
			int old = data._PlayerSuspicionLevel;
			// The level is clamped before it is compared with the old one. With a max of 100,
			// level 95 plus 20 stores 100 and the screen hears +5; at 100, a further +20 changes
			// nothing, so nothing is logged or notified.
			data._PlayerSuspicionLevel = Mathf.Clamp(inLevel, 0, _PlayerSuspicionLevelMax);
			data._PlayerSuspicionHighestEver = System.Math.Max(data._PlayerSuspicionHighestEver, data._PlayerSuspicionLevel);
			if (data._PlayerSuspicionLevel == old)
				return;
			Log.Msg("Illicit: player suspicion " + old + " -> " + data._PlayerSuspicionLevel);
			Teldelin.Gui.KarGuiScreenLogicConvo convoGui = FindObjectOfType<Teldelin.Gui.KarGuiScreenLogicConvo>();
			if (convoGui)
				convoGui.NotifySuspicionChanged(data._PlayerSuspicionLevel - old);
		}

		public bool IsPlayerInTrespassingZone() { return PlayerTrespassingZone != null; }

		public void HandlePlayerSpottedTrespassing(PM2AreaTriggerTrespassZone inZone, GameObject inSpotter)
		{
			// The zone's own amount wins over the default; a null zone falls back to
			// _SuspicionForTrespassing.
			Confront(inSpotter, inZone ? inZone._SuspicionIncrease : _SuspicionForTrespassing, sConvoEntryTrespassing, "trespassing");
		}

		public void HandlePlayerSpottedStealing(GameObject inItem, GameObject inSpotter)
		{
			Log.Msg("Illicit: " + (inSpotter ? inSpotter.name : "someone") + " saw the player steal " + (inItem ? inItem.name : "something"));
			// Unlike Confront, this checks neither the spotter's profile nor its sight, and it
			// adds suspicion on every call.
			AddPlayerSuspicionLevel(_SuspicionForStealing);
		}

		// Reported every frame while the lock is worked; a character confronts once.
		public void HandlePlayerSpottedPicklocking(GameObject inTarget, GameObject inSpotter)
		{
			Confront(inSpotter, _SuspicionForPicklocking, sConvoEntryPicklocking, "picking the lock of " + (inTarget ? inTarget.name : "something"));
		}

		protected void Confront(GameObject inSpotter, int inSuspicion, string inEntryPoint, string inWhat)
		{
			PM2CharProfile profile = inSpotter ? inSpotter.GetComponent<PM2CharProfile>() : null;
			PM2CharPlayerSpotter eyes = inSpotter ? inSpotter.GetComponent<PM2CharPlayerSpotter>() : null;
			// Nothing happens for a spotter with no profile, one that may not report, one that
			// already reported, or one whose PM2CharPlayerSpotter cannot see the player. A spotter
			// without that component counts as seeing.
			if (profile == null || !profile.CanSpotIllicitActions() || profile._HasSpottedPlayerDoingIllicit || (eyes && !eyes.CanSeePlayer()))
				return;
			// The mark is set first, so the picklocking reports sent every frame stop after the
			// first accepted one.
			profile._HasSpottedPlayerDoingIllicit = true;
			Log.Msg("Illicit: " + inSpotter.name + " saw the player " + inWhat);
			AddPlayerSuspicionLevel(inSuspicion);
			PM2AIBrainNPC brain = inSpotter.GetComponent<PM2AIBrainNPC>();
			if (brain && profile.GetConversation() && profile.GetConversation().HasEntryPoint(inEntryPoint))
				brain.ChangeState(new CNPCApproachPlayer(inEntryPoint));
		}

		public void HandlePlayerCaughtTrespassing()
		{
			PM2GameController.GetScenarioData()._PlayerCaughtTrespassingCount++;
		}

		public void HandleGuardStartingChase(PM2AIBrainGuard inGuard)
		{
			// HashSet.Add is false for a guard already listed, so the count rises only when a
			// chase starts.
			if (_ChasingGuards.Add(inGuard))
				PM2GameController.GetScenarioData()._GuardChaseCount++;
		}

		public void HandleGuardEndingChase(PM2AIBrainGuard inGuard)
		{
			_ChasingGuards.Remove(inGuard);
		}
	}

	// An area the player may not enter: while the player is inside, characters who see the player report it.
	[DontStore]
	public class PM2AreaTriggerTrespassZone : PM2.AreaTrigger.PM2AreaPlayerTrigger
	{
		public int _SuspicionIncrease = 10;

		protected override void HandlePlayerEntered()
		{
			PM2SceneLogicMain.GetIllicit().PlayerTrespassingZone = this;
		}

		protected override void HandlePlayerExited()
		{
			// This check keeps the exit from an older overlapping zone from clearing the newer
			// zone the player is still in.
			if (PM2SceneLogicMain.GetIllicit().PlayerTrespassingZone == this)
				PM2SceneLogicMain.GetIllicit().PlayerTrespassingZone = null;
		}
	}
}
