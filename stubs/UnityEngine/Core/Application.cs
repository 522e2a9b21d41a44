// Stand-in for UnityEngine.Application: a plain stand-in, not Unity's code.
// persistentDataPath defaults to a folder under the user's local data; the host may set it (SetPersistentDataPath).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        private static string dataPath;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string product = Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";
                    SetPersistentDataPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product));
                }
                return dataPath;
            }
        }

        public static bool isEditor => false;

        public static bool isMobilePlatform => false;

        /// <summary>
        /// Fixed at true, unlike Unity, which reports whether the player has focus.
        /// </summary>
        public static bool isFocused => true;

        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(2) ?? "1.0";

        public static SystemLanguage systemLanguage
        {
            get
            {
                try
                {
                    string language = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName.Split(' ')[0];
                    return Enum.TryParse(language, out SystemLanguage value) ? value : SystemLanguage.Unknown;
                }
                catch (CultureNotFoundException)
                {
                    return SystemLanguage.Unknown;
                }
            }
        }

        // Stand-in only: Quit asks the host to end its frame loop
        public static bool QuitRequested { get; private set; }

        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            dataPath = path;
        }

        /// <summary>
        /// Only logs the URL; Unity's OpenURL hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => QuitRequested = true;
    }
}
