/*
 * Starts DeckA for each test and checks NPC brains, conversations, guards and suspicion. It moves
 * the player around and reads the state object each brain reports. Guard tests use
 * Game.StandBeforeGuard, which waits until the crew quarters guard has set off along z from a
 * patrol node. It then places the player some metres ahead of the guard on its heading, so the two
 * meet head-on. Suspicion is read from the illicit manager of the current scene, and chase and
 * bribe counts from the scenario data.
 */
using K.Convo;
using PM2;
using PM2.AI;
using PM2.AI.State;
using PM2.Char;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// NPCs, conversations, guards and stealth (J44-J50), in deck A.
	public class NpcTests
	{
		/// <summary>
		/// The 4 s wait lets the level finish loading before the test acts.
		/// </summary>
		static void DeckA() { Game.Start("DeckA"); Game.Do("wait 4"); }
		static PM2AIBrainGuard Guard { get { return Game.Guard; } }
		static PM2.Illicit.IllicitManager Illicit { get { return PM2SceneLogicMain.GetIllicit(); } }

		[Fact]
		public void J44_TalkingRunsTheResponsesScriptsUntilTheEnd()
		{
			DeckA();
			Game.StandAt(-4, 3.5f);
			// Standing at (-4,3.5) brings the barman within reach; his greeting must be on screen
			// and his brain in the conversing state.
			Game.Interact("char_barman");
			Game.Showing("guiconvo_thread: Welcome to the bar, Ada. What'll it be?");
			Assert.IsType<CNPCConversing>(Game.Get<PM2AIBrainNPC>("char_barman").GetCurrentState());
			Game.Do("click guiconvo_response0", "wait 0.3");
			// After response 0 the barman's stored state shows an attitude of 1 and that he has
			// met the player.
			Game.Showing("guiconvo_thread: Plum brandy, our finest. That's drink number 1 tonight.");
			PM2CharacterState barman = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID("barman");
			Assert.Equal(1, barman._AttitudeToPlayer);
			Assert.True(barman._HasMetPlayer);
			// Alpha2 ends the talk here: no conversation is active, the thread text is gone from
			// the screen, and the brain is back in the chill state.
			Game.Do("key Alpha2", "wait 0.3");
			Assert.False(PM2SceneLogicMain.Get().GetConvoManager().IsConversing());
			Assert.DoesNotContain("guiconvo_thread", Game.Shown());
			Assert.IsType<CNPCChill>(Game.Get<PM2AIBrainNPC>("char_barman").GetCurrentState());
		}

		[Fact]
		public void J45_TheBarmanWandersAndStaresOnceSuspicionIsHigh()
		{
			DeckA();
			Vector3 start = Game.Obj("char_borovik").transform.position;
			// After 6 s a wandering NPC must have moved; then suspicion 5 and a nearby player make
			// the barman stare.
			Game.Do("wait 6");
			Assert.NotEqual(start, Game.Obj("char_borovik").transform.position);
			Assert.IsType<CNPCWander>(Game.Get<PM2AIBrainNPC>("char_borovik").GetCurrentState());
			Illicit.SetPlayerSuspicionLevel(5);
			Game.StandAt(-4, 3);
			Game.Do("wait 1");
			Assert.IsType<CNPCStareAtPlayer>(Game.Get<PM2AIBrainNPC>("char_barman").GetCurrentState());
		}

		[Fact]
		public void J46_J50_TheBarmanSeesTheBarLockPickedWalksUpAndConfronts()
		{
			DeckA();
			Game.StandAt(-4.5f, 0.5f);
			// The lock pick is seen while Mouse0 is still held, before release; suspicion becomes
			// 15 and the barman starts to approach.
			Game.Do("key Alpha1", "wait 0.3", "lookat door_bar_storeroom", "hold Mouse0");
			Assert.Contains("Illicit: char_barman saw the player picking the lock of door_bar_storeroom", Game.Log);
			Game.Do("release Mouse0");
			Assert.Equal(15, Illicit.GetPlayerSuspicionLevel());
			Assert.IsType<CNPCApproachPlayer>(Game.Get<PM2AIBrainNPC>("char_barman").GetCurrentState());
			// Within 4 s the barman reaches the player and opens his conversation at the
			// Picklocking entry point.
			Game.Do("wait 4");
			Assert.Contains("approaching player with entry point Picklocking", Game.Log);
			Game.Showing("guiconvo_thread: What are you doing to that lock? I'm telling the captain.");
			Game.Do("click guiconvo_response0", "wait 2");
			// Response 0 lowers suspicion from 15 to 10, and the HUD label reports a decrease.
			Assert.Equal(10, Illicit.GetPlayerSuspicionLevel());
			Game.Showing("lblSuspicionIncreased: Suspicion decreased");
		}

		[Fact]
		public void J47_TheGuardPatrolsAndChasesThePlayerItSees()
		{
			DeckA();
			Vector3 start = Guard.transform.position;
			// After 3 s of patrol the guard has moved; standing 3 m ahead of it for 2 s must start
			// exactly one chase.
			Game.Do("wait 3");
			Assert.NotEqual(start, Guard.transform.position);
			Assert.IsType<CGuardPatrol>(Guard.GetCurrentState());
			Game.StandBeforeGuard(3);
			Game.Do("wait 2");
			Assert.Equal(1, PM2GameController.GetScenarioData()._GuardChaseCount);
		}

		[Fact]
		public void J48_ACaughtPlayerIsSentAwayAndTheGuardsReset()
		{
			DeckA();
			// At 4 m ahead, 4 s is enough for the guard to reach the player and open the halt
			// conversation; response 0 moves the player to within 0.2 m of wp_guard_release, and
			// the guard returns to patrol.
			Game.StandBeforeGuard(4);
			Game.Do("wait 4");
			Game.Showing("guiconvo_thread: Halt! Passengers have no business here.");
			Game.Do("click guiconvo_response0", "wait 0.5");
			Vector3 release = Game.Obj("wp_guard_release").transform.position;
			Assert.True((Game.PlayerGO.transform.position - release).magnitude < 0.2f);
			Assert.Equal(1, PM2GameController.GetScenarioData()._PlayerCaughtByGuardAndResetCount);
			Assert.IsType<CGuardPatrol>(Guard.GetCurrentState());
		}

		[Fact]
		public void J49_ABribeStopsTheGuard()
		{
			DeckA();
			// The bribe costs 3, so a loot amount of 10 becomes 7.
			Game.Inventory.AddLoot(10);
			Game.StandBeforeGuard(4);
			Game.Do("wait 4", "click guiconvo_response0", "wait 0.3", "click guiconvo_response0", "wait 0.3");
			Assert.True(Guard._IsBribed);
			Assert.Equal(7, Game.Inventory.GetLootAmount());
			Assert.Equal(1, PM2GameController.GetScenarioData()._GuardsBribedCount);
			Game.Do("wait 2");
			Assert.IsType<CGuardPatrol>(Guard.GetCurrentState());
		}

		[Fact]
		public void GuardChaseRules()
		{
			// Three rules are checked in turn, each followed by standing at (25,-20), out of the
			// guard's way: a carried talk gizmo prevents a chase, a 0.3 s sighting at 6 m starts
			// none, and at 0.6 m a 0.3 s sighting starts one.
			DeckA();
			// a badge holder is ignored
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_talkgizmo0", false);
			Game.StandBeforeGuard(6);
			Game.Do("wait 2.5");
			Assert.IsNotType<CGuardChase>(Guard.GetCurrentState());
			Game.StandAt(25, -20);
			Game.Inventory.DestroyItem(Game.Inventory.GetItemOfID("item_talkgizmo0"));
			Game.Do("wait 1");
			// seen only briefly: no chase yet
			Game.StandBeforeGuard(6);
			Game.Do("wait 0.3");
			Assert.IsNotType<CGuardChase>(Guard.GetCurrentState());
			Game.StandAt(25, -20);
			Game.Do("wait 1");
			// very close: at once
			Assert.Equal(0, PM2GameController.GetScenarioData()._GuardChaseCount);
			Game.StandBeforeGuard(0.6f);
			Game.Do("wait 0.3");
			Assert.Equal(1, PM2GameController.GetScenarioData()._GuardChaseCount);
		}

		[Fact]
		public void J50_TrespassingAndStealingInSightRaiseSuspicion()
		{
			DeckA();
			Game.StandAt(-4, 3.5f);
			// Taking the bottle in the barman's sight sets suspicion to 20.
			Game.Interact("item_booze_lyska");
			Assert.Equal(20, Illicit.GetPlayerSuspicionLevel());
			Game.WaitGuardSetOff();
			float ahead = Mathf.Sign(Guard.transform.forward.z);
			// Standing 1.5 m behind the guard, with z clamped to 7.5..16.5, puts the player in the
			// trespassing zone; standing 2.5 m ahead of the guard for 0.3 s must then add 10,
			// making 30.
			Game.StandAt(10, Mathf.Clamp(Guard.transform.position.z - 1.5f * ahead, 7.5f, 16.5f));
			Assert.True(Illicit.IsPlayerInTrespassingZone());
			Game.StandAt(10, Guard.transform.position.z + 2.5f * Mathf.Sign(Guard.transform.forward.z));
			Game.Do("wait 0.3");
			// On failure, the message lists only the log lines that mention Illicit, split on the
			// newline character.
			Assert.True(30 == Illicit.GetPlayerSuspicionLevel(), string.Join("\n", System.Array.FindAll(Game.Log.Split((char)10), l => l.Contains("Illicit"))));
		}
	}
}
