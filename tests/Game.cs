using System;
using System.IO;
using System.Reflection;
using K;
using Teldelin;
using Teldelin.Host;
using PM2.AI.State;
using UnityEngine;

namespace Teldelin.Tests
{
	// Starts the game as the start program does and drives it with the typed commands; the output is kept.
	public static class Game
	{
		static StringWriter sOut;

		public static void Start(params string[] args)
		{
			sOut = new StringWriter();
			System.Console.SetOut(sOut);
			// a new run of the program
			typeof(KarSceneLogicMainMenu).GetField("_AgreedToEula", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Globals.sCfg = CConfig.Load();
			Lang.sLocalizationManager.LoadAll();
			Program.Boot(args);
		}

		public static void Do(params string[] lines)
		{
			foreach (string l in lines)
				Player.Execute(l);
		}

		// To the main menu with the licence screen closed.
		public static void Menu(params string[] args)
		{
			Start(args);
			Do("wait 6", "click btnCloseMe", "wait 0.5");
		}

		// A new game from the main menu, played until the first level is ready.
		public static void NewGame()
		{
			Menu();
			Do("click btnStart", "wait 4");
		}

		public static string Log { get { return sOut.ToString(); } }

		// The dev console opened and the commands typed into it.
		public static void Console(params string[] commands)
		{
			Do("key BackQuote", "wait 0.5");
			foreach (string c in commands) Do("type txtCommand " + c);
		}

		// Story state set from the console, which is then closed.
		public static void Story(params string[] commands)
		{
			Console(commands);
			Do("click btnClose", "wait 0.5");
		}

		// The stats server on this machine, listening on the port; the setting points the game at it.
		public static void StatsServerAt(int port, string setting, string path)
		{
			System.Threading.Thread server = new System.Threading.Thread(() => StatsServer.Main(new[] { port.ToString() })) { IsBackground = true };
			server.Start();
			System.Threading.Thread.Sleep(300);
			Globals.sCfg.SetStr(setting, "http://127.0.0.1:" + port + path);
		}

		// What the screen shows now.
		public static string Shown()
		{
			int mark = sOut.GetStringBuilder().Length;
			Do("show");
			return sOut.ToString().Substring(mark);
		}

		// The screen shows the text (the screen is in the failure message).
		public static void Showing(string text) { string s = Shown(); Xunit.Assert.True(s.Contains(text), s); }

		public static GameObject Obj(string name) { return GameObject.Find(name); }
		public static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }

		// Looks at the object and presses the Interact key.
		public static void Interact(string name) { Do("lookat " + name, "key Mouse0", "wait 0.3"); }

		// Stands the player at a place, as walking there would.
		public static void StandAt(float x, float z) { PlayerGO.transform.position = new Vector3(x, 0.9f, z); Do("wait 0.2"); }

		public static PM2.AI.PM2AIBrainGuard Guard { get { return Get<PM2.AI.PM2AIBrainGuard>("guard_crewquarters"); } }

		// The player stands on the guard's way, some metres ahead of it, once it has set off from a patrol node.
		static bool SetOff()
		{
			Transform g = Guard.transform;
			return Guard.GetCurrentState() is CGuardPatrol && Guard._myCharWalker.IsWalking() && Mathf.Abs(g.forward.z) > 0.999f && (g.forward.z > 0 ? g.position.z < 10 : g.position.z > 14);
		}

		public static void WaitGuardSetOff()
		{
			for (int i = 0; i < 900 && !SetOff(); i++)
				Player.Frame();
		}

		public static void StandBeforeGuard(float metres)
		{
			WaitGuardSetOff();
			StandAt(Guard.transform.position.x, Guard.transform.position.z + metres * Mathf.Sign(Guard.transform.forward.z));
		}

		public static PM2.Inventory.PM2InventoryHandler Inventory { get { return PlayerGO.GetComponent<PM2.Inventory.PM2InventoryHandler>(); } }
		public static K.CMultiVarContainer Vars { get { return PM2.PM2SceneLogicMain.Get().GameplayVars(); } }
		public static GameObject PlayerGO { get { return GameObject.FindGameObjectWithTag("Player"); } }
	}
}
