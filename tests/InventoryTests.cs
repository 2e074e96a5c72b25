/*
 * Plays short scenes through the Game helpers to check items, tools and world interactables. Each
 * test boots a new game or starts DeckA, moves the player with StandAt, and acts with Interact
 * (look at the object, press Mouse0, wait 0.3 s) or by holding and releasing keys. It then asserts
 * on the inventory handler, on the interactable's own component, or on printed text. Game.Shown
 * returns only what one fresh show command prints, while Game.Log holds all output since boot, so
 * messages printed at the moment of an action are searched for in Log.
 */
using PM2;
using PM2.Audio;
using PM2.Interactable;
using Teldelin.Interactable;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Inventory, tools and world interactables (J28-J42).
	public class InventoryTests
	{
		[Fact]
		public void J28_J30_StartingItemsAreListedOnTheInventoryScreen()
		{
			Game.NewGame();
			Assert.True(Game.Inventory.HasItemOfID("item_battery0"));
			Game.Do("key I", "wait 0.5");
			string shown = Game.Shown();
			// Item rows are clones of a template object, which gives the (Clone) suffix in their
			// names.
			Assert.Contains("templateItem(Clone): Battery", shown);
			Assert.Contains("Title: Tools", shown);
		}

		[Fact]
		public void J29_TakingAnItemMovesItIntoTheInventory()
		{
			Game.NewGame();
			Game.Interact("item_booze");
			Assert.True(Game.Inventory.HasItemOfID("item_booze"));
			// Taking an item removes its object from the world, so GameObject.Find returns null.
			Assert.Null(GameObject.Find("item_booze"));
			Assert.Contains("Picked up Bottle of plum brandy.", Game.Shown());
		}

		[Fact]
		public void CarryLimitRefusesAFourthBattery()
		{
			Game.NewGame();
			// The battery is taken once at the start position and once more from (5,-2); after
			// these the count is 3.
			Game.Interact("item_battery0");
			Game.StandAt(5, -2);
			Game.Interact("item_battery0");
			Assert.Equal(3, Game.Inventory.GetItemCountOfID("item_battery0"));
			// The next pick-up is refused, the count stays at 3, and the refusal is found in the
			// log.
			Game.Interact("item_battery0");
			Assert.Equal(3, Game.Inventory.GetItemCountOfID("item_battery0"));
			Assert.Contains("You can't carry any more of that.", Game.Log);
		}

		[Fact]
		public void J31_NumberKeysEquipToolsAndUnequipEmptiesTheHand()
		{
			Game.NewGame();
			// The tools go straight into the inventory; Alpha1 must select the lockateer, Alpha3
			// the gearheart, and Mouse1 must empty the hand.
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_lockateer0", false);
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_gearheart0", false);
			Game.Do("key Alpha1", "wait 0.3");
			Assert.Equal("item_lockateer0", Game.Inventory.GetEquippedItem().name);
			Game.Do("key Alpha3", "wait 0.3");
			Assert.Equal("item_gearheart0", Game.Inventory.GetEquippedItem().name);
			Assert.Contains("lblEquippedItem: Equipped: Gearheart", Game.Shown());
			Game.Do("key Mouse1", "wait 0.3");
			Assert.Null(Game.Inventory.GetEquippedItem());
		}

		[Fact]
		public void J32_J33_PickTimeShrinksWithBatteries()
		{
			Game.NewGame();
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_lockateer0", false);
			// Holding Mouse0 on the lock for 1.6 s with no batteries leaves the door locked.
			Game.Do("key Alpha1", "wait 0.3", "lookat door_storage", "hold Mouse0", "wait 1.6", "release Mouse0", "wait 0.3");
			PM2InteractableDoorLogic door = Game.Get<PM2InteractableDoorLogic>("door_storage");
			Assert.True(door.IsLocked());
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_battery0", false);
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_battery0", false);
			Game.Do("wait 1", "hold Mouse0", "wait 1.6", "release Mouse0", "wait 0.3");
			// After two batteries are added, the same 1.6 s hold opens the lock, so the pick time
			// has to fall below 1.6 s.
			Assert.False(door.IsLocked());
			Assert.True(door.IsOpen());
			Assert.Contains("The lock gives way.", Game.Log);
		}

		[Fact]
		public void J34_GearheartTriggersTheGearboxAndOpensItsDoor()
		{
			Game.NewGame();
			// Without the gearheart the gearbox only prints a refusal; with it equipped, a 3.5 s
			// hold triggers the gearbox, and that opens door_upperdeck.
			Game.Interact("gearbox_engy");
			Assert.Contains("You need a tool to start these gears.", Game.Log);
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_gearheart0", false);
			Game.Do("key Alpha3", "wait 0.3", "lookat gearbox_engy", "hold Mouse0", "wait 3.5", "release Mouse0", "wait 0.5");
			Assert.True(Game.Get<KarInteractableGearboxLogic>("gearbox_engy")._HasBeenTriggered);
			Assert.True(Game.Get<PM2InteractableDoorLogic>("door_upperdeck").IsOpen());
		}

		[Fact]
		public void J35_GyroPointsAtTheTasksMarkerAndSpinsWithoutOne()
		{
			Game.NewGame();
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_questgyro", false);
			Game.Do("key X", "wait 0.3");
			// The yaw of the equipped gyro's dial child is sampled 0.1 s apart: at the start it
			// must hold steady with no missing-marker error, and after the task is completed from
			// the console it must change.
			Transform dial = Game.Inventory.GetEquippedItem().transform.Find("dial");
			float before = dial.localRotation.eulerAngles.y;
			Game.Do("wait 0.1");
			// The angles are compared to two decimals.
			Assert.Equal(before, dial.localRotation.eulerAngles.y, 2);
			Assert.DoesNotContain("Failed to find quest marker", Game.Log);
			Game.Story("QUEST_TASK_COMPLETE TheOpening 0 TalkToRadio");
			before = dial.localRotation.eulerAngles.y;
			Game.Do("wait 0.1");
			Assert.NotEqual(before, dial.localRotation.eulerAngles.y);
		}

		[Fact]
		public void J27_J36_LootAddsMoneyOnceAndNotifiesItWithTheMoneySprite()
		{
			Game.NewGame();
			// The component is fetched before the interaction because taking the loot deactivates
			// its object, and GameObject.Find does not return inactive objects.
			KarInteractableLootLogic loot = Game.Get<KarInteractableLootLogic>("loot_coins");
			Game.Interact("loot_coins");
			Assert.Equal(5, Game.Inventory.GetLootAmount());
			// The sprite markup, including the double space before it, is matched literally.
			Game.Showing("Found 5  [sprite \"icon_currency\"].");
			Assert.False(loot.gameObject.activeSelf);
			// A direct second HandleInteractedWith returns false and leaves the amount at 5, so
			// the loot pays only once.
			Assert.False(loot.HandleInteractedWith(Game.PlayerGO, null));
			Assert.Equal(5, Game.Inventory.GetLootAmount());
		}

		[Fact]
		public void J37_GizmoGiverGivesTheGizmoChosenAtTheTicketBooth()
		{
			Game.NewGame();
			Game.Story("GV_SET Level.EngyS.PickedUpTicket true");
			Game.StandAt(-8, 1);
			Game.Interact("char_ticketmaster");
			// The ticketmaster conversation is driven by response index 0, then 1, then 0; the
			// giver then hands out item_venticator0 and records that a first gizmo was picked up.
			Game.Do("click guiconvo_response0", "wait 0.3", "click guiconvo_response1", "wait 0.3", "click guiconvo_response0", "wait 0.5");
			Game.StandAt(0, 0);
			Game.Interact("gizmo_giver");
			Assert.True(Game.Inventory.HasItemOfID("item_venticator0"));
			Assert.True(Game.Vars.GetBool("Player.Stats.FirstGizmo.HasBeenPickedUp"));
		}

		[Fact]
		public void J38_LockedDoorRefusesWithoutItsKeyAndOpensWithIt()
		{
			Game.NewGame();
			// Without the key the door stays locked and shows its message; once the key at
			// (4.5,-2) is taken, the same door unlocks and opens, and after 2 s another
			// interaction closes it.
			Game.Interact("door_office");
			PM2InteractableDoorLogic door = Game.Get<PM2InteractableDoorLogic>("door_office");
			Assert.True(door.IsLocked());
			Assert.Contains("This door is locked.", Game.Shown());
			Game.StandAt(4.5f, -2);
			Game.Interact("item_key_office");
			Game.StandAt(0, 0);
			Game.Interact("door_office");
			Assert.False(door.IsLocked());
			Assert.True(door.IsOpen());
			Game.Do("wait 2");
			Game.Interact("door_office");
			Assert.False(door.IsOpen());
		}

		[Fact]
		public void J40_TheBookOpensTheNameScreenAndSigningSetsTheName()
		{
			Game.NewGame();
			Game.StandAt(0, -4.5f);
			Game.Interact("ticket_book");
			// The full name is stored as the first and last name joined by one space, and signing
			// also sets the ticket flag.
			Game.Do("wait 0.3", "type txtboxFirstName Vera", "type txtboxLastName Lind", "click btnSign", "wait 0.3");
			Assert.Equal("Vera Lind", Game.Vars.GetStr("Player.FullName"));
			Assert.True(Game.Vars.GetBool("Level.EngyS.PickedUpTicket"));
		}

		[Fact]
		public void J41_JukeboxPausesAndResumes()
		{
			Game.NewGame();
			PM2EntityJukebox juke = Game.Get<PM2EntityJukebox>("jukebox");
			// The jukebox's AudioSource plays from the start, and each interaction toggles the
			// pause.
			Assert.True(Game.Obj("jukebox").GetComponent<AudioSource>().isPlaying);
			Game.Interact("jukebox");
			Assert.True(juke.IsPaused());
			Assert.False(Game.Obj("jukebox").GetComponent<AudioSource>().isPlaying);
			Game.Interact("jukebox");
			Assert.False(juke.IsPaused());
		}

		[Fact]
		public void J42_PunchcardWakesTheGearbox()
		{
			// The test starts directly in DeckA, and the 4 s wait lets the level load.
			Game.Start("DeckA");
			Game.Do("wait 4");
			Game.StandAt(5, -3);
			Game.Interact("punchcard_reader");
			Assert.Contains("The reader needs a punchcard.", Game.Log);
			Assert.False(Game.Get<KarInteractableGearboxLogic>("gearbox_decka").IsActive());
			Game.StandAt(5, -6.5f);
			Game.Interact("item_punchcard0");
			Game.StandAt(5, -3);
			Game.Interact("punchcard_reader");
			Assert.True(Game.Get<KarInteractableGearboxLogic>("gearbox_decka").IsActive());
			// Using the reader consumes the punchcard from the inventory.
			Assert.False(Game.Inventory.HasItemOfID("item_punchcard0"));
		}
	}
}
