// The start of the game: plays the Unity player's part. It registers the game's scenes by name, loads the first
// one (or the scene named on the command line, as the editor's play button does) and runs the player loop on
// typed commands from standard input. "--demo" starts the demo build.
using System;
using UnityEngine;

namespace Teldelin.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Boot(args);
			Player.Run(Console.In);
			return 0;
		}

		// Everything the editor would hold, ready for the first frame.
		public static void Boot(params string[] args)
		{
			Player.Reset();
			Prefabs.DemoBuild = Array.IndexOf(args, "--demo") >= 0;
			Scenes.StartScene = Scenes.First;
			foreach (string a in args)
				if (!a.StartsWith("--"))
					Scenes.StartScene = a;
			dfInput.Register();
			Scenes.Register();
			Scenes.LoadFirst();
		}
	}
}
