using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility.GameAnalytics
{
    /// <summary>
    /// Records the gameplay of the analytics build in files and uploads them to the game's logging service;
    /// does nothing while not enabled.
    /// </summary>
    public static class GameAnalytics
    {
        /// <summary>
        /// Send appends the request and then "&amp;i=" directly, so this address must end with a
        /// slash and every request must already carry a query.
        /// </summary>
        private const string LoggingService = "http://activation.example/logging/game/";

        private static MonoBehaviour _monoBehaviour;
        private static string _recordsFile;

        public static bool Enabled { get; set; }

        private static string RecordsFolder
        {
            get
            {
                // CreateDirectory does nothing when the folder exists, so each access is safe to
                // repeat.
                var folder = Path.Combine(Application.persistentDataPath, "analytics");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// A static class cannot run coroutines, so a hidden object hosts them; it is created on
        /// first use.
        /// </summary>
        private static MonoBehaviour MonoBehaviour
        {
            get
            {
                if (_monoBehaviour != null)
                    return _monoBehaviour;
                _monoBehaviour = new GameObject("GameAnalytics").AddComponent<MonoBehaviourProxy>();
                _monoBehaviour.gameObject.hideFlags = HideFlags.HideAndDontSave;
                // Keeps the host object, and the uploads it runs, alive across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(_monoBehaviour.gameObject);
                return _monoBehaviour;
            }
        }

        /// <summary>
        /// Sends every recorded file to the logging service and removes those it accepted.
        /// </summary>
        public static void CheckForUploads()
        {
            if (!Enabled)
                return;

            // Clearing the current file makes the next event start a new file, so nothing is
            // appended to a file that is being uploaded and may be deleted.
            _recordsFile = null;
            foreach (var file in Directory.GetFiles(RecordsFolder, "*.records"))
                MonoBehaviour.StartCoroutine(Send("analytics.php?d=" + Uri.EscapeDataString(File.ReadAllText(file)), () => File.Delete(file)));
        }

        public static void RecordEvent(GameAnalyticsProgressType type, LevelRecodData data = null)
        {
            Record(type.ToString(), data);
        }

        public static void RecordEvent(GameAnalyticsActionType type, PuzzleTileRecodData data = null)
        {
            Record(type.ToString(), data);
        }

        public static void UploadUserRating(string levelId, float difficulty, float feel, float joy, DateTime time)
        {
            if (!Enabled)
                return;

            // Invariant culture keeps a dot as decimal separator; "o" is the round-trip time
            // format. No callback, so a failed rating is not kept.
            MonoBehaviour.StartCoroutine(Send("rating.php?l=" + Uri.EscapeDataString(levelId) + "&d=" + difficulty.ToString(CultureInfo.InvariantCulture) + "&f=" + feel.ToString(CultureInfo.InvariantCulture) + "&j=" + joy.ToString(CultureInfo.InvariantCulture) + "&t=" + time.ToString("o"), null));
        }

        private static void Record(string type, object data)
        {
            if (!Enabled)
                return;

            // One file per run of events, named by the ticks of its first event; each line is
            // "time;type;json", with the json part empty when data is null.
            _recordsFile = _recordsFile ?? Path.Combine(RecordsFolder, DateTime.Now.Ticks + ".records");
            File.AppendAllText(_recordsFile, DateTime.Now.ToString("o") + ";" + type + ";" + (data == null ? string.Empty : JsonUtility.ToJson(data)) + "\n");
        }

        private static IEnumerator Send(string request, Action onAccepted)
        {
            var www = new WWW(LoggingService + request + "&i=" + SystemInfo.deviceUniqueIdentifier);
            yield return www;

            // Any other reply or a failed request leaves onAccepted uncalled.
            if (www.text.Contains("state=ok") && onAccepted != null)
                onAccepted();
        }

        private class MonoBehaviourProxy : MonoBehaviour
        {
        }
    }
}
