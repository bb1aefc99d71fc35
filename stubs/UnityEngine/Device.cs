// Stand-in for Unity's device and platform services (headless): SystemInfo with this machine's values, Screen, Social (not signed in), crash reporting, Android Java calls and WWW (no network), all logged.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum DeviceType { Desktop }

    public sealed class SystemInfo
    {
        static string s_DeviceUniqueIdentifier;

        // Stable per machine: the SHA-1 of the machine's name, in hex, as Unity gives on desktops.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceUniqueIdentifier == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                    s_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return s_DeviceUniqueIdentifier;
            }
        }

        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static string deviceModel
        {
            get
            {
                const string dmi = "/sys/class/dmi/id/product_name";
                string model = File.Exists(dmi) ? File.ReadAllText(dmi).Trim() : "";
                return model.Length > 0 ? model : "PC";
            }
        }

        // In megabytes.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // A portrait phone the size of the game's reference resolution (750 x 1334, about 9:16).
    public sealed class Screen
    {
        public static int width { get { return 750; } }
        public static int height { get { return 1334; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // No social platform is signed in: Authenticate answers false in a later frame, reports fail.
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {

            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social.localUser.Authenticate: no social platform, not signed in");
                if (callback != null) EngineHost.Post(() => callback(false));
            }
        }

        static readonly ILocalUser s_LocalUser = new LocalUser();

        public static ILocalUser localUser { get { return s_LocalUser; } }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Debug.Log("Social.LoadAchievements: the user must be authenticated first");
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Social.ReportProgress(" + achievementID + ", " + progress + "): not signed in");
            if (callback != null) EngineHost.Post(() => callback(false));
        }
    }

    // Java calls have no Android runtime here: each is logged and returns nothing.
    public class AndroidJavaObject
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            Debug.Log("AndroidJavaObject " + className + ": no Java runtime");
        }

        public void CallStatic(string methodName, params object[] args) { Debug.Log("AndroidJava " + m_ClassName + "." + methodName + "() static: no Java runtime"); }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Debug.Log("AndroidJava " + m_ClassName + "." + fieldName + " static field: no Java runtime");
            return default(FieldType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    // There is no network: a request finishes at once with an error, and no texture.
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
            this.url = url;
            error = "no network: " + url + " was not fetched";
            Debug.Log("WWW " + url + ": " + error);
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public Texture2D texture { get { return null; } }
        public override bool keepWaiting { get { return false; } }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string cloudProjectId, string appVersion = "", string userMetadata = "")
        {
            Debug.Log("CrashReporting.Init(" + cloudProjectId + ", " + appVersion + ", " + userMetadata + "): nothing is sent");
        }
    }
}
