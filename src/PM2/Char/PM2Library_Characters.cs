/*
 * Keeps the scenario's character assets and makes sure the game data holds one state per asset,
 * carrying at least that asset's default charvars. Id lookups ignore case and scan the lists in
 * order. Verify builds a throwaway state from every asset's defaults for the script evaluator;
 * where two assets define the same charvar, the later asset's value stays.
 */
using System.Collections.Generic;
using K;

namespace PM2.Char
{
	// Every character of the scenario; their states live in the game data.
	public class PM2Library_Characters : PM2LibraryBase
	{
		public List<PM2CharacterAsset> _Characters = new List<PM2CharacterAsset>();

		// One state per character; states loaded from a save are kept, and gain the charvars defined since.
		public override void ConfigureScenarioData(PM2GameData inData)
		{
			base.ConfigureScenarioData(inData);
			// With no game data after the base call, nothing is built, and GetCharacterStateOfID
			// gives null too.
			if (_GameData == null)
				return;
			foreach (PM2CharacterAsset asset in _Characters)
			{
				PM2CharacterState state = GetCharacterStateOfID(asset._CharID);
				if (state == null)
				{
					state = new PM2CharacterState();
					state._CharID = asset._CharID;
					_GameData._CharacterStates.Add(state);
				}
				// Example: a saved DrinksPoured of "3" stays "3", while a saved state lacking
				// CanTakeParachute gets "true".
				foreach (CIStrStrKVP kv in asset._DefaultCharVars.KeyValuePairs)
					if (!state.HasCharvar(kv.Key))
						state.SetCharVar(kv.Key, kv.Value);
			}
		}

		// Scripts are verified against a state holding every charvar any character defines.
		public override void Verify()
		{
			PM2ScriptEvaluator scripty = PM2GameController.GetScripty() as PM2ScriptEvaluator;
			// Nothing is set unless the evaluator is a PM2ScriptEvaluator.
			if (scripty == null)
				return;
			PM2CharacterState dummy = new PM2CharacterState();
			foreach (PM2CharacterAsset asset in _Characters)
				foreach (CIStrStrKVP kv in asset._DefaultCharVars.KeyValuePairs)
					dummy.SetCharVar(kv.Key, kv.Value);
			scripty._DummyConvoCharState = dummy;
		}

		public PM2CharacterAsset GetCharacterOfID(string inID)
		{
			foreach (PM2CharacterAsset asset in _Characters)
				if (string.Equals(asset._CharID, inID, System.StringComparison.OrdinalIgnoreCase))
					return asset;
			return null;
		}

		public PM2CharacterState GetCharacterStateOfID(string inID)
		{
			if (_GameData == null)
				return null;
			foreach (PM2CharacterState state in _GameData._CharacterStates)
				if (string.Equals(state._CharID, inID, System.StringComparison.OrdinalIgnoreCase))
					return state;
			return null;
		}

		public void LogCharVars()
		{
			if (_GameData == null)
				return;
			foreach (PM2CharacterState state in _GameData._CharacterStates)
			{
				string vars = string.Empty;
				foreach (CIStrStrKVP kv in state._CharVars.KeyValuePairs)
					vars += " " + kv.Key + "=" + kv.Value;
				Log.Msg("Char [" + state._CharID + "] met=" + state._HasMetPlayer + " attitude=" + state._AttitudeToPlayer + " drunkness=" + state._DrunknessLevel + vars);
			}
		}
	}
}
