// Stand-in for Steamworks.NET's Workshop (SteamUGC): items kept in <user dir>/steam_workshop/<id>/, answers through CallResult a frame later.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks {
    public enum ERemoteStoragePublishedFileVisibility {
        k_ERemoteStoragePublishedFileVisibilityPublic, k_ERemoteStoragePublishedFileVisibilityFriendsOnly, k_ERemoteStoragePublishedFileVisibilityPrivate
    }

    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity }

    public struct AppId_t {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct PublishedFileId_t {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
    }

    public struct UGCUpdateHandle_t {
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
    }

    public struct SteamAPICall_t {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct CreateItemResult_t {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public sealed class CallResult<T> {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        readonly APIDispatchDelegate func;

        CallResult(APIDispatchDelegate func) { this.func = func; }
        public static CallResult<T> Create(APIDispatchDelegate func) { return new CallResult<T>(func); }
        public void Set(SteamAPICall_t call) { SteamCalls.Listen(call, result => func((T)result, false)); }
    }

    // Answers of asynchronous calls, handed to their CallResult at the start of the next frame.
    static class SteamCalls {
        class Pending {
            public ulong id;
            public object result;
            public int frame;
            public Action<object> listener;
        }
        static readonly List<Pending> pending = new List<Pending>();
        static ulong lastId;

        // Hooked once; Engine.Reset drops the answers of the run before.
        static SteamCalls() { Engine.FrameStarted += Deliver; }
        internal static void Reset() { pending.Clear(); }

        internal static SteamAPICall_t Issue(object result) {
            pending.Add(new Pending { id = ++lastId, result = result, frame = Time.frameCount });
            return new SteamAPICall_t(lastId);
        }

        internal static void Listen(SteamAPICall_t call, Action<object> listener) {
            Pending p = pending.Find(x => x.id == call.m_SteamAPICall);
            if (p != null) p.listener = listener;
        }

        static void Deliver() {
            foreach (Pending p in pending.ToArray()) {
                if (p.frame >= Time.frameCount) continue;
                pending.Remove(p);
                p.listener?.Invoke(p.result);
            }
        }
    }

    public static class SteamUGC {
        class ItemUpdate {
            public string title, description, content, preview;
            public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
            public IList<string> tags = new string[0];
        }
        static readonly Dictionary<ulong, ItemUpdate> updates = new Dictionary<ulong, ItemUpdate>();
        static string ItemFolder(ulong id) { return ItemFolder(SteamManager.Folder("steam_workshop"), id); }
        static string ItemFolder(string workshop, ulong id) { return Path.Combine(workshop, id.ToString()); }

        public static SteamAPICall_t CreateItem(AppId_t consumerApp, EWorkshopFileType fileType) {
            CreateItemResult_t result = new CreateItemResult_t { m_eResult = EResult.k_EResultNotLoggedOn };
            if (SteamManager.Initialized) {
                string workshop = SteamManager.Folder("steam_workshop");
                ulong id = 1;
                while (Directory.Exists(ItemFolder(workshop, id))) id++;
                Directory.CreateDirectory(ItemFolder(workshop, id));
                result.m_eResult = EResult.k_EResultOK;
                result.m_nPublishedFileId = new PublishedFileId_t(id);
            }
            return SteamCalls.Issue(result);
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t consumerApp, PublishedFileId_t item) {
            updates[item.m_PublishedFileId] = new ItemUpdate();
            return new UGCUpdateHandle_t(item.m_PublishedFileId);
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string title) { updates[handle.m_UGCUpdateHandle].title = title; return true; }
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string description) { updates[handle.m_UGCUpdateHandle].description = description; return true; }
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility visibility) { updates[handle.m_UGCUpdateHandle].visibility = visibility; return true; }
        public static bool SetItemTags(UGCUpdateHandle_t handle, IList<string> tags) { updates[handle.m_UGCUpdateHandle].tags = tags; return true; }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string contentFolder) { updates[handle.m_UGCUpdateHandle].content = contentFolder; return true; }
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string previewFile) { updates[handle.m_UGCUpdateHandle].preview = previewFile; return true; }

        // A missing item, content folder or preview file answers k_EResultFileNotFound.
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string changeNote) {
            ulong id = handle.m_UGCUpdateHandle;
            ItemUpdate update = updates[id];
            updates.Remove(id);
            string folder = ItemFolder(id);
            SubmitItemUpdateResult_t result = new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFileNotFound, m_nPublishedFileId = new PublishedFileId_t(id) };
            if (Directory.Exists(folder) && (update.content == null || Directory.Exists(update.content)) && (update.preview == null || File.Exists(update.preview))) {
                if (update.content != null) {
                    foreach (string file in Directory.GetFiles(update.content)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
                }
                if (update.preview != null) File.Copy(update.preview, Path.Combine(folder, "preview.png"), true);
                File.WriteAllLines(Path.Combine(folder, "item.txt"), new[] {
                    "title: " + update.title, "description: " + update.description, "visibility: " + update.visibility, "tags: " + string.Join(",", update.tags)
                });
                Debug.Log("Steam workshop: item " + id + " \"" + update.title + "\" updated (" + update.visibility + ")");
                result.m_eResult = EResult.k_EResultOK;
            }
            return SteamCalls.Issue(result);
        }

        // Every item in the workshop folder counts as subscribed and installed.
        public static uint GetNumSubscribedItems() { return (uint)Directory.GetDirectories(SteamManager.Folder("steam_workshop")).Length; }

        public static uint GetSubscribedItems(PublishedFileId_t[] items, uint maxEntries) {
            uint count = 0;
            foreach (string folder in Directory.GetDirectories(SteamManager.Folder("steam_workshop"))) {
                if (count < maxEntries && ulong.TryParse(Path.GetFileName(folder), out ulong id)) items[count++] = new PublishedFileId_t(id);
            }
            return count;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t item, out ulong sizeOnDisk, out string folder, uint folderSize, out uint timeStamp) {
            folder = ItemFolder(item.m_PublishedFileId);
            bool installed = Directory.Exists(folder);
            sizeOnDisk = installed ? (ulong)Directory.GetFiles(folder).Sum(f => new FileInfo(f).Length) : 0;
            timeStamp = installed ? (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(folder)).ToUnixTimeSeconds() : 0;
            return installed;
        }
    }
}
