/*
 * Holds one player's save profile: per-level progress, running score and soul totals, and three
 * typed key-value stores. At runtime the data lives in dictionaries, which Unity's JsonUtility
 * cannot serialize. OnBeforeSerialize therefore copies each dictionary into a pair of parallel key
 * and value arrays, and OnAfterDeserialize rebuilds the dictionaries from them. ToJson and
 * FromJson rely on that pair of callbacks. Callers get instances only from New or FromJson,
 * because the constructor is private.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Puzzle.Scripts.Data
{
    [Serializable]
    public class User : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Id that New uses when none is passed; UserManager saves a user with this id to the
        /// unchanged base data path.
        /// </summary>
        public const string DefaultUserId = "anyone";

        /// <summary>
        /// Stored as passed to New and exposed read-only; nothing in this class interprets it.
        /// </summary>
        [SerializeField] private byte[] _version;
        /// <summary>
        /// Both stamps are DateTime.Now.Ticks values in local time. The last-change stamp stays 0
        /// until a level result is recorded, and UserManager.Merge compares it to decide which copy
        /// wins.
        /// </summary>
        [SerializeField] private long _creationTimeStamp;
        [SerializeField] private long _lastChangeTimeStamp;

        [SerializeField] private string _id;
        [SerializeField] private string _name;

        /// <summary>
        /// Running totals kept equal to the sums of Score and Souls over every entry in _progress;
        /// SetProgressForLevel subtracts a level's old values before adding its new ones.
        /// </summary>
        [SerializeField] private int _overallScore;
        [SerializeField] private int _overallSouls;

        /// <summary>
        /// Parallel arrays written only by OnBeforeSerialize and read by OnAfterDeserialize; index
        /// i of a key array pairs with index i of its value array.
        /// </summary>
        [SerializeField] private string[] _names;
        [SerializeField] private LevelProgress[] _proceedings;

        [SerializeField] private string[] _floatKeys;
        [SerializeField] private float[] _floatValues;

        [SerializeField] private string[] _intKeys;
        [SerializeField] private int[] _intValues;

        [SerializeField] private string[] _stringKeys;
        [SerializeField] private string[] _stringValues;

        /// <summary>
        /// Live stores used at runtime; they stay null after the private constructor until New or
        /// OnAfterDeserialize assigns them.
        /// </summary>
        private Dictionary<string, LevelProgress> _progress;

        private Dictionary<string, float> _floats;
        private Dictionary<string, int> _ints;
        private Dictionary<string, string> _strings;

        /// <summary>
        /// Private, so callers go through New or FromJson, the two paths that set up the
        /// dictionaries.
        /// </summary>
        private User()
        {
        }

        public byte[] Version
        {
            get { return _version; }
        }

        public long CreationTimeStamp
        {
            get { return _creationTimeStamp; }
        }

        public long LastChangeTimeStamp
        {
            get { return _lastChangeTimeStamp; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int OverallScore
        {
            get { return _overallScore; }
        }

        public int OverallSouls
        {
            get { return _overallSouls; }
        }

        public static User New(byte[] version, string id = DefaultUserId)
        {
            var profile = new User
            {
                _version = version,
                _creationTimeStamp = DateTime.Now.Ticks,
                _lastChangeTimeStamp = 0,

                _id = id,
                _name = id,

                _overallScore = 0,
                _overallSouls = 0,

                _progress = new Dictionary<string, LevelProgress>(),

                _floats = new Dictionary<string, float>(),
                _ints = new Dictionary<string, int>(),
                _strings = new Dictionary<string, string>()
            };

            return profile;
        }

        /// <summary>
        /// Records a level result only if it beats the stored score; it returns false and changes
        /// nothing when the level already holds a score greater than or equal to score. Example:
        /// with 50 points and 1 soul stored, a call with 80, finished, twoSouls and bestResult
        /// lowers the totals by 50 and 1, sets the entry to 80 and 2 souls, then raises the totals
        /// by 80 and 2.
        /// </summary>
        public bool SetProgressForLevel(string levelName, int score, bool twoSouls, bool finished, bool bestResult)
        {
            if (_progress.ContainsKey(levelName) && score <= _progress[levelName].Score)
            {
                return false;
            }

            if (_progress.ContainsKey(levelName))
            {
                _overallScore -= _progress[levelName].Score;
                _overallSouls -= _progress[levelName].Souls;
            }
            else
            {
                _progress[levelName] = new LevelProgress();
            }

            _progress[levelName].Score = score;
            // Souls reflect only this call: 0 when not finished, 2 when two souls are possible and
            // this is a best result, otherwise 1. Finished and BestResult are OR-ed, so once true
            // they stay true even if Souls drops.
            _progress[levelName].Souls = finished ? (twoSouls && bestResult ? 2 : 1) : 0;
            _progress[levelName].Finished |= finished;
            _progress[levelName].BestResult |= bestResult;

            _overallScore += score;
            _overallSouls += _progress[levelName].Souls;

            // Only a recorded improvement moves the change stamp, which Merge uses to pick the
            // newer profile.
            _lastChangeTimeStamp = DateTime.Now.Ticks;

            return true;
        }

        /// <summary>
        /// Returns the stored entry itself through the interface, or null for a level with no
        /// recorded result.
        /// </summary>
        public ILevelProgress GetProgressForLevel(string levelName)
        {
            return _progress.ContainsKey(levelName) ? _progress[levelName] : null;
        }

        public void OnBeforeSerialize()
        {
            DictionaryToArrays(_progress, out _names, out _proceedings);

            DictionaryToArrays(_floats, out _floatKeys, out _floatValues);
            DictionaryToArrays(_ints, out _intKeys, out _intValues);
            DictionaryToArrays(_strings, out _stringKeys, out _stringValues);
        }

        /// <summary>
        /// Runs after JsonUtility fills the serialized fields; each dictionary is rebuilt from
        /// scratch, so it holds only what the arrays carried.
        /// </summary>
        public void OnAfterDeserialize()
        {
            ArraysToDictionary(_names, _proceedings, out _progress);

            ArraysToDictionary(_floatKeys, _floatValues, out _floats);
            ArraysToDictionary(_intKeys, _intValues, out _ints);
            ArraysToDictionary(_stringKeys, _stringValues, out _strings);
        }

        /// <summary>
        /// Removes the key from only the first store that has it, checking floats, then ints, then
        /// strings; a key held in two stores keeps its later copy.
        /// </summary>
        public void DeleteKey(string key)
        {
            if (_floats.ContainsKey(key))
            {
                _floats.Remove(key);
            }
            else if (_ints.ContainsKey(key))
            {
                _ints.Remove(key);
            }
            else if (_strings.ContainsKey(key))
            {
                _strings.Remove(key);
            }
        }

        public float GetFloat(string key, float defaultValue = 0f)
        {
            return _floats.ContainsKey(key) ? _floats[key] : defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return _ints.ContainsKey(key) ? _ints[key] : defaultValue;
        }

        public string GetString(string key, string defaultValue = null)
        {
            return _strings.ContainsKey(key) ? _strings[key] : defaultValue;
        }

        /// <summary>
        /// True when any of the three stores holds the key, whatever its type; the typed getters
        /// still return their default for a key held by another store.
        /// </summary>
        public bool HasKey(string key)
        {
            if (_floats.ContainsKey(key))
            {
                return true;
            }

            if (_ints.ContainsKey(key))
            {
                return true;
            }

            if (_strings.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each setter adds or overwrites within its own store only, so one key can exist in
        /// several stores at once.
        /// </summary>
        public void SetFloat(string key, float value)
        {
            _floats[key] = value;
        }

        public void SetInt(string key, int value)
        {
            _ints[key] = value;
        }

        public void SetString(string key, string value)
        {
            _strings[key] = value;
        }

        public static User FromJson(string json)
        {
            return JsonUtility.FromJson<User>(json);
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Copies in the dictionary's enumeration order; keys[i] and values[i] always come from the
        /// same entry.
        /// </summary>
        private void DictionaryToArrays<T>(Dictionary<string, T> dictionary, out string[] keys, out T[] values)
        {
            var index = 0;
            keys = new string[dictionary.Count];
            values = new T[dictionary.Count];

            foreach (var kvp in dictionary)
            {
                keys[index] = kvp.Key;
                values[index] = kvp.Value;
                index++;
            }
        }

        /// <summary>
        /// Always assigns a new dictionary, so the caller never gets null. On missing or mismatched
        /// arrays it logs an error and leaves that dictionary empty. A repeated key makes Add
        /// throw.
        /// </summary>
        private void ArraysToDictionary<T>(string[] keys, T[] values, out Dictionary<string, T> dictionary)
        {
            dictionary = new Dictionary<string, T>();

            if (keys == null || values == null || keys.Length != values.Length)
            {
                Debug.LogError("could not deserialize save data!");
                return;
            }

            for (var i = 0; i < keys.Length; i++)
            {
                dictionary.Add(keys[i], values[i]);
            }
        }

        /// <summary>
        /// Per-level record; it is private, so outside code reaches it only through ILevelProgress
        /// while this class sets its fields.
        /// </summary>
        [Serializable]
        private class LevelProgress : ILevelProgress
        {
            [SerializeField] private int _score;
            [SerializeField] private int _souls;
            [SerializeField] private bool _finished;
            [SerializeField] private bool _bestResult;

            public int Score
            {
                get { return _score; }
                set { _score = value; }
            }

            public int Souls
            {
                get { return _souls; }
                set { _souls = value; }
            }

            public bool Finished
            {
                get { return _finished; }
                set { _finished = value; }
            }

            public bool BestResult
            {
                get { return _bestResult; }
                set { _bestResult = value; }
            }
        }
    }
}
