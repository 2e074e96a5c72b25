using K;

namespace PM2
{
	// The playthrough's gameplay variables, saved with the game data.
	[System.Serializable]
	[SerializeAll]
	public class PM2GameplayVarsState
	{
		public CMultiVarContainer _Vars = new CMultiVarContainer();
	}
}
