/*
 * Keeps the single active User and moves it to and from disk. The static constructor subscribes to
 * level finish and failure events, which record progress on the active user and save when the
 * score improved; it then loads the default user file. SaveData writes the user's JSON, passed
 * through Cryption.Encrypt, to a file chosen by the user's id and raises DataSaved with those
 * bytes. LoadUser and Merge reverse that path with Cryption.Decrypt.
 */
using System;
using System.IO;
using System.Text;
using Assets.Puzzle.Scripts.Utility.Data;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Puzzle.Scripts.Data
{
    public static class UserManager
    {
        /// <summary>
        /// Initialized with empty handlers so they can be raised without a null check.
        /// </summary>
        public static event Action<byte[]> DataSaved = data => { };
        public static event Action UserSwitched = () => { };

        /// <summary>
        /// Passed to User.New as the version for every user created here.
        /// </summary>
        private static readonly byte[] UserVersion = new byte[3];

        private static User _user;

        public static User ActiveUser
        {
            get { return _user; }
        }

        static UserManager()
        {
            Level.LevelFinishedWith += (puzzleTile, bestResult) =>
            {
                var levelManager = LevelManager.Instance;
                var levelId = levelManager.CurrentLevelId;
                // A level whose MinScore differs from its MaxScore can award two souls; equal
                // values limit it to one.
                var twoSouls = levelManager.CurrentLevel.MinScore != levelManager.CurrentLevel.MaxScore;

                if (_user.SetProgressForLevel(levelId, ScoreManager.Instance.Score, twoSouls, true, bestResult))
                {
                    SaveData();
                }
            };

            Level.LevelFailedWith += puzzleTile =>
            {
                var levelManager = LevelManager.Instance;
                var levelId = levelManager.CurrentLevelId;
                var twoSouls = levelManager.CurrentLevel.MinScore != levelManager.CurrentLevel.MaxScore;

                if (_user.SetProgressForLevel(levelId, ScoreManager.Instance.Score, twoSouls, false, false))
                {
                    SaveData();
                }
            };

            // Loads the default user's file; LoadUser falls back to a new user if the file is
            // missing or unreadable.
            _user = LoadUser(StaticData.UserDataFilePath);
        }

        /// <summary>
        /// Starts a fresh profile with empty progress and stores but keeps the current id and name;
        /// nothing is written until SaveData runs.
        /// </summary>
        public static void Reset()
        {
            var id = _user.Id;
            var name = _user.Name;

            _user = User.New(UserVersion);

            _user.Id = id;
            _user.Name = name;
        }

        public static void SaveData()
        {
            try
            {
                // The default id uses the base path as is. Any other id replaces the file name but
                // keeps the directory and extension: a base path of /data/user.json with id p1
                // gives /data/p1.json.
                var userDataFilePath = _user.Id == User.DefaultUserId
                    ? StaticData.UserDataFilePath
                    : ReplaceDummyFileNameById(StaticData.UserDataFilePath, _user.Id);

                var userJson = _user.ToJson();
                var source = Encoding.Default.GetBytes(userJson);
                var data = Cryption.Encrypt(source);
                File.WriteAllBytes(userDataFilePath, data);

                // DataSaved is raised only in play mode. Any exception while saving is logged and
                // swallowed, so callers get no sign of failure.
                if (Application.isPlaying)
                {
                    DataSaved(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void Merge(byte[] externalData)
        {
            if (externalData != null && externalData.Length > 0)
            {
                var decodedData = Cryption.Decrypt(externalData);

                var externalUser = User.FromJson(Encoding.Default.GetString(decodedData));

                // The external copy replaces the active user only when its last change is strictly
                // newer; this method neither saves nor raises UserSwitched.
                if (externalUser.LastChangeTimeStamp > _user.LastChangeTimeStamp)
                {
                    _user = externalUser;
                }
            }
        }

        public static void UseUser(string id, string name = null)
        {
            var userDataFilePath = ReplaceDummyFileNameById(StaticData.UserDataFilePath, id);
            // When no file exists for this id, LoadUser returns the current user, which is then
            // renamed to the new id, so its progress carries over.
            _user = LoadUser(userDataFilePath, _user);
            _user.Id = id;
            _user.Name = name ?? id;

            UserSwitched();
        }

        private static string ReplaceDummyFileNameById(string path, string id)
        {
            var pathWithoutBaseName = Path.GetDirectoryName(path);

            // A bare file name has no directory part; in that case the path comes back unchanged.
            if (string.IsNullOrEmpty(pathWithoutBaseName))
            {
                return path;
            }

            var extension = Path.GetExtension(path);
            var newFileName = id + extension;

            var result = Path.GetFullPath(Path.Combine(pathWithoutBaseName, newFileName));

            return result;
        }

        /// <summary>
        /// Returns defaultUser, or a new user when that is null, if the file is missing or if
        /// reading, decoding or parsing throws; exceptions are logged.
        /// </summary>
        private static User LoadUser(string userDataFilePath, User defaultUser = null)
        {
            User user;
            try
            {
                if (File.Exists(userDataFilePath))
                {
                    var data = File.ReadAllBytes(userDataFilePath);
                    var decodedData = Cryption.Decrypt(data);
                    var loadedUserJson = Encoding.Default.GetString(decodedData);
                    user = User.FromJson(loadedUserJson);
                }
                else
                {
                    user = defaultUser ?? User.New(UserVersion);
                }
            }
            catch (Exception e)
            {
                user = defaultUser ?? User.New(UserVersion);
                Debug.LogException(e);
            }

            return user;
        }
    }
}
