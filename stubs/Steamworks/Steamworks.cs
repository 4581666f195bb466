// Stand-in for Steamworks.NET and its SteamManager sample script: Steam is a platform service that is not
// here, so SteamManager is never initialized and the game takes its non-Steam paths.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool ResetAllStats(bool bAchievementsToo) => false;
    }

    public static class SteamUtils
    {
        public static string GetSteamUILanguage() => "english";
    }
}
