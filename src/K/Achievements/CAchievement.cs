using System;
using UnityEngine;

namespace K.Achievements
{
	/// <summary>
	/// The per-playthrough state of an achievement: a value, so a snapshot does not change with it.
	/// </summary>
	[Serializable]
	public struct CAchievementState
	{
		public bool _Unlocked;
		public int _Progress;
	}

	/// <summary>
	/// One achievement, set up in the Inspector: unlocked when its progress reaches its goal.
	/// Title and description are tags of the "localizedstrings" category.
	/// </summary>
	[Serializable]
	public class CAchievement
	{
		public string _ID;
		public string _Title;
		public string _Description;
		public int _Goal = 1;
		public string _SteamStat = string.Empty;
		public string _ShowProgressIfUnlockedID = string.Empty;
		public Texture _IconLocked;
		public Texture _IconUnlocked;

		[SerializeField] CAchievementState _State;

		public bool Unlocked { get { return _State._Unlocked; } set { _State._Unlocked = value; } }
		public CAchievementState State { get { return _State; } set { _State = value; } }

		public int GetProgress() { return _State._Progress; }

		/// <summary>
		/// True only for the call that unlocks it.
		/// </summary>
		public bool SetProgress(int inProgress)
		{
			_State._Progress = inProgress;
			if (_State._Unlocked || inProgress < _Goal)
				return false;
			_State._Unlocked = true;
			return true;
		}

		public void SetProgressNoUnlock(int inProgress) { _State._Progress = inProgress; }

		public float GetProgressPercent()
		{
			return _Goal <= 0 ? 1f : Mathf.Clamp01((float)_State._Progress / _Goal);
		}

		public bool IsSteamStatTracked() { return !string.IsNullOrEmpty(_SteamStat); }

		public string GetTitleLocalized() { return Lang.GetStr("localizedstrings", _Title); }
		public string GetDescriptionLocalized() { return Lang.GetStr("localizedstrings", _Description); }

		public Texture GetCurrentIcon() { return Unlocked ? _IconUnlocked : _IconLocked; }
	}

	[Serializable] public class CStrAchievementKVP : CKeyValuePair<string, CAchievement> { }
	[Serializable] public class CStrAchievementMap : CMap<CStrAchievementKVP, string, CAchievement> { }
	[Serializable] public class CStrAchievementStateKVP : CKeyValuePair<string, CAchievementState> { }
	[Serializable] public class CStrAchievementStateMap : CMap<CStrAchievementStateKVP, string, CAchievementState> { }
}
