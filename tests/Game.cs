using System;
using System.IO;
using System.Reflection;
using K;
using Teldelin;
using Teldelin.Host;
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
			Console.SetOut(sOut);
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

		// What the screen shows now.
		public static string Shown()
		{
			int mark = sOut.GetStringBuilder().Length;
			Do("show");
			return sOut.ToString().Substring(mark);
		}

		public static GameObject Obj(string name) { return GameObject.Find(name); }
		public static GameObject PlayerGO { get { return GameObject.FindGameObjectWithTag("Player"); } }
	}
}
