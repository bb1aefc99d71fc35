// Stand-in for Unity's Application (headless, Unity 5.3-5.6 API): scene loading, quitting, the log callback, device facts.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    // The languages of the game's terms file, and Unknown for the others.
    public enum SystemLanguage { English, French, Unknown }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback s_LogCallback;
        static string s_DataPath;

        public static int loadedLevel { get { return Engine.s_LoadedLevel; } }
        public static string loadedLevelName { get { return Engine.s_LoadedLevelName; } }

        // Takes effect at the end of the current frame, as in Unity.
        public static void LoadLevel(int index) { Engine.RequestLoad(index); }

        // Completes a frame later with the same load.
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoadAsync(index); }

        // Ends EngineHost.Run after the current frame.
        public static void Quit() { EngineHost.QuitRequested = true; }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static int targetFrameRate { get; set; }

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        // Unity 5: the last handler registered replaces the earlier one.
        public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }

        // This machine's language.
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                while (!c.IsNeutralCulture && c.Name != "") c = c.Parent;
                if (c.Name == "") return SystemLanguage.English;
                string english = c.EnglishName.Split(' ')[0];
                SystemLanguage lang;
                return Enum.TryParse(english, out lang) ? lang : SystemLanguage.Unknown;
            }
        }

        // A folder of its own under the temp directory, emptied by EngineHost.Reset.
        public static string persistentDataPath
        {
            get
            {
                if (s_DataPath == null) s_DataPath = Path.Combine(Path.GetTempPath(), "headless-unity-" + Environment.ProcessId, "persistent");
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }

        internal static void ResetAll()
        {
            s_LogCallback = null;
            targetFrameRate = 0;
            if (s_DataPath != null && Directory.Exists(s_DataPath)) Directory.Delete(s_DataPath, true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // src only imports this namespace (scenes load through Application.LoadLevel); Unity's scene manager.
    public static class SceneManager { }
}
