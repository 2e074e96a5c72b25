using K;

namespace PM2
{
	// Every gameplay variable the scenario defines, with its starting value.
	public class PM2Library_GameplayVars : PM2LibraryBase
	{
		public CIStrStrMap _GameplayVars = new CIStrStrMap();

		public bool HasGameVar(string inName)
		{
			return _GameplayVars.ContainsKey(inName);
		}

		// A new playthrough starts with every defined variable; a loaded one keeps its values and gains the
		// variables defined since.
		public override void ConfigureScenarioData(PM2GameData inData)
		{
			base.ConfigureScenarioData(inData);
			if (_GameData == null)
				return;
			if (_GameData._GameplayVarState == null)
				_GameData._GameplayVarState = new PM2GameplayVarsState();
			if (_GameData._GameplayVarState._Vars == null)
				_GameData._GameplayVarState._Vars = new CMultiVarContainer();
			foreach (CIStrStrKVP kv in _GameplayVars.KeyValuePairs)
				if (!_GameData._GameplayVarState._Vars.HasKey(kv.Key))
					_GameData._GameplayVarState._Vars.SetStr(kv.Key, kv.Value);
		}
	}
}
