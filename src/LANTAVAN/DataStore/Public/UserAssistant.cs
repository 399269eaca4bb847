/*
 * The current player is loaded lazily from one file and cached in a static field. Save writes the
 * player back and reports the outcome to an optional callback. After a load, and after a
 * successful save, AcceptChanges is called, so the player's change tracking starts from what is on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANTAVAN.DataStore.Core;
using LANTAVAN.DataStore.Core.Local;
using LANTAVAN.Utilities;
using UnityEngine;

namespace LANTAVAN.DataStore.Public
{
    /// <summary>
    /// Keeps the current player's data in a file under Application.persistentDataPath.
    /// </summary>
    public static class UserAssistant
    {
        private const string FileName = "LocalUser.dat";
        private static LocalUser _currentUser;

        /// <summary>
        /// Read from the file on first use; a new player when there is none. Set to null to read it again.
        /// </summary>
        public static LocalUser CurrentUser
        {
            get { return _currentUser ?? (_currentUser = Load()); }
            set { _currentUser = value; }
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        private static LocalUser Load()
        {
            if (File.Exists(FilePath))
            {
                LocalUser user = FileIO.Deserialize<LocalUser>(File.ReadAllBytes(FilePath));
                user.AcceptChanges();
                return user;
            }
            // A fresh player exists only in memory; the file first appears on the first Save.
            return new LocalUser("Player", 0, 1f, 0, new Dictionary<string, int>(), new Dictionary<string, int>(), 0, 0,
                new Dictionary<int, List<int>>(), new Dictionary<string, int>());
        }

        public static void Save(Action<Result> callback)
        {
            Result result;
            try
            {
                // Creates the folder first, so the first save on a new install does not fail.
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllBytes(FilePath, FileIO.SerializeToBytes(CurrentUser));
                // Marked as saved only after the write succeeds.
                CurrentUser.AcceptChanges();
                result = new Result(true, "Saved");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("Saving the player failed: " + e.Message);
                result = new Result(false, "SaveFailed", e.Message);
            }
            if (callback != null) callback(result);
        }
    }
}
