// The start of the game: plays the Unity player's part. It registers the game's scenes by name, loads the first
// one and runs the player loop on typed commands from standard input.
using System;
using UnityEngine;

namespace Teldelin.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Boot();
			Player.Run(Console.In);
			return 0;
		}

		// Everything the editor would hold, ready for the first frame.
		public static void Boot()
		{
			Player.Reset();
			dfInput.Register();
			Scenes.Register();
			Scenes.LoadFirst();
		}
	}
}
