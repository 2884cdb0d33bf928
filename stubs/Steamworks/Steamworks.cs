// Stand-in for Steamworks.NET: friends (persona name, overlay printed), remote storage as files, achievements kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks {
    public enum EResult {
        k_EResultOK = 1, k_EResultFileNotFound, k_EResultTimeout, k_EResultNotLoggedOn, k_EResultInsufficientPrivilege
    }

    public static class SteamFriends {
        public static string GetPersonaName() { return SteamManager.PersonaName; }
        public static void ActivateGameOverlayToWebPage(string url) { Debug.Log("Steam overlay: " + url); }
    }

    // Steam Cloud: files in <user dir>/steam_remote/.
    public static class SteamRemoteStorage {
        static string PathOf(string fileName) { return Path.Combine(SteamManager.Folder("steam_remote"), fileName); }

        public static bool FileExists(string fileName) { return File.Exists(PathOf(fileName)); }
        public static int GetFileSize(string fileName) {
            string path = PathOf(fileName);
            return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
        }

        public static int FileRead(string fileName, byte[] data, int count) {
            string path = PathOf(fileName);
            if (!File.Exists(path)) return 0;
            byte[] bytes = File.ReadAllBytes(path);
            int read = Math.Min(bytes.Length, count);
            Array.Copy(bytes, data, read);
            return read;
        }

        public static bool FileWrite(string fileName, byte[] data, int count) {
            using (FileStream stream = File.Create(PathOf(fileName))) stream.Write(data, 0, count);
            return true;
        }
    }

    // Achievements, stored in <user dir>/steam_stats.txt (one name a line).
    public static class SteamUserStats {
        static readonly HashSet<string> achievements = new HashSet<string>();
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "steam_stats.txt"); } }

        public static bool RequestCurrentStats() {
            achievements.Clear();
            if (File.Exists(FilePath)) achievements.UnionWith(File.ReadAllLines(FilePath));
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved) {
            achieved = achievements.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name) {
            if (achievements.Add(name)) Debug.Log("Steam achievement unlocked: " + name);
            return true;
        }

        public static bool StoreStats() {
            File.WriteAllLines(FilePath, achievements);
            Debug.Log("Steam stats stored: " + string.Join(", ", achievements));
            return true;
        }
    }
}
