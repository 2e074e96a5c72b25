// The scenes and prefabs the Unity editor would hold, by the names the game loads.
namespace Teldelin.Host
{
	public static class Scenes
	{
		public static void Register()
		{
		}

		public static void LoadFirst()
		{
		}
	}
}
