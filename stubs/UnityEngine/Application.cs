// Stand-in for UnityEngine.Application, Screen, QualitySettings, Resources and the player enums (Unity is absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        Switch = 32,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The host may point these at folders of its own.</summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "storybook-persistent");
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath = AppContext.BaseDirectory;

        public static bool isPlaying = true;
        public static bool isEditor = false;
        /// <summary>Set by the host: false while the window is in the background.</summary>
        public static bool isFocused = true;
        public static bool runInBackground;
        /// <summary>
        /// Unity reads platform and systemLanguage from the machine; here they are fixed defaults
        /// that the host may set.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static int targetFrameRate = -1;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;
        public static string version = "1.0";
        public static bool quitRequested;

        internal static void RaiseLog(string message, LogType type)
        {
            if (logMessageReceived != null)
            {
                // Unlike Unity, the stack trace handed to listeners is always empty.
                logMessageReceived(message, "", type);
            }
        }

        /// <summary>
        /// Unity closes the player here; this stub only sets quitRequested, which the host has to
        /// check.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width = 1920;
        public static int height = 1080;
        public static bool fullScreen = true;

        public static Rect safeArea
        {
            get { return new Rect(0, 0, width, height); }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class Resources
    {
        /// <summary>The host's assets by path; Load answers from them.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            return Assets.TryGetValue(path, out asset) ? asset as T : null;
        }

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Takes every key that starts with path, so "ui" also matches "uikit/x", where Unity
            // loads only the folder or file that path names.
            return Assets.Where(p => p.Key.StartsWith(path)).Select(p => p.Value).OfType<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // No asset is unloaded; the operation comes back already finished.
            return AsyncOperation.Done();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineLoop.AllObjects().OfType<T>().ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return EngineLoop.AllObjects().Where(type.IsInstanceOfType).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Copier.InitFields(so);
            EngineLoop.Register(so);
            EngineLoop.CallMessage(so, "Awake");
            EngineLoop.CallMessage(so, "OnEnable");
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
