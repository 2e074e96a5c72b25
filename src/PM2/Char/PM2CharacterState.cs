/*
 * Holds one character's facts for this playthrough and its named string variables. GetCharVar
 * gives an empty string for a missing name, so a caller that must tell missing from empty asks
 * HasCharvar first.
 */
using K;

namespace PM2.Char
{
	// A character's state in this playthrough, saved with the game data.
	[System.Serializable]
	[SerializeAll]
	public class PM2CharacterState
	{
		public string _CharID;
		public bool _HasMetPlayer;
		public int _AttitudeToPlayer;
		public int _DrunknessLevel;
		public CIStrStrMap _CharVars = new CIStrStrMap();

		public bool HasCharvar(string inName) { return _CharVars.ContainsKey(inName); }
		public string GetCharVar(string inName) { return _CharVars.ContainsKey(inName) ? _CharVars[inName] : string.Empty; }
		public void SetCharVar(string inName, string inValue) { _CharVars.SetOrAdd(inName, inValue); }
	}
}
