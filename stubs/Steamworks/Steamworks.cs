// Stand-in for Facepunch.Steamworks (SteamClient, SteamUserStats, SteamUtils): a plain stand-in, not Facepunch's or Valve's code.
// A local client kept in memory: no Steam, no sign-in, no store; stats are stored nowhere remote.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid { get; private set; }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            IsValid = true;
        }
    }

    public static class SteamUserStats
    {
        internal static readonly HashSet<string> Achieved = new HashSet<string>();

        public static bool StoreStats()
        {
            return SteamClient.IsValid;
        }

        public static bool ResetAll(bool includeAchievements)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }
            if (includeAchievements)
            {
                Achieved.Clear();
            }
            return true;
        }
    }

    public enum GamepadTextInputMode
    {
        Normal = 0
    }

    public enum GamepadTextInputLineMode
    {
        SingleLine = 0
    }

    // There is no Big Picture overlay here, so no gamepad text input is ever shown or dismissed.
    public static class SteamUtils
    {
        public static event Action<bool> OnGamepadTextInputDismissed;

        public static bool IsSteamInBigPictureMode => false;

        public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "")
        {
            return false;
        }

        public static string GetEnteredGamepadText()
        {
            return string.Empty;
        }
    }
}
