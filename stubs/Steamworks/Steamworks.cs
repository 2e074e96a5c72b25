// Stand-in for Steamworks.NET and its SteamManager sample: the Steam client does not run on these machines, so
// Steam is never initialized, nobody is logged on, stats and achievement calls change nothing and return false,
// and callbacks never fire. No setting or start makes it answer as a running Steam.
using System;
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t { public uint m_AppId; }
    public struct CSteamID { public ulong m_SteamID; }
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        DispatchDelegate _handler;
        public static Callback<T> Create(DispatchDelegate handler) { return new Callback<T> { _handler = handler }; }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate _handler;
        public static CallResult<T> Create(APIDispatchDelegate handler = null) { return new CallResult<T> { _handler = handler }; }
    }

    public static class SteamAPI { public static bool IsSteamRunning() { return false; } }
    public static class SteamUser { public static bool BLoggedOn() { return false; } }
    /// <summary>
    /// Gives an empty name, where Steamworks.NET gives the Steam display name of the logged-on
    /// user.
    /// </summary>
    public static class SteamFriends { public static string GetPersonaName() { return ""; } }
    /// <summary>
    /// Gives an app id of 0 rather than the id of the app Steam started.
    /// </summary>
    public static class SteamUtils { public static AppId_t GetAppID() { return new AppId_t(); } }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() { return false; }
        public static bool SetAchievement(string name) { return false; }
        public static bool ClearAchievement(string name) { return false; }
        public static bool GetAchievement(string name, out bool achieved) { achieved = false; return false; }
        public static bool SetStat(string name, int value) { return false; }
        public static bool GetStat(string name, out int value) { value = 0; return false; }
        public static bool StoreStats() { return false; }
    }

    public struct UserStatsReceived_t
    {
        public const int k_iCallback = 1101;
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public const int k_iCallback = 1102;
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public const int k_iCallback = 1103;
        public ulong m_nGameID;
        public bool m_bGroupAchievement;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct UserStatsUnloaded_t
    {
        public const int k_iCallback = 1108;
        public CSteamID m_steamIDUser;
    }
}

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
