// The game's Steam Workshop access: creates and updates the uploaded level's item, and lists installed levels.
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class SteamWorkshopUCG
    {
        public static readonly SteamWorkshopUCG Instance = new SteamWorkshopUCG();

        // The game's Steam app id is not in the scripts; this one stands in for it.
        private static readonly AppId_t appId = new AppId_t(0);

        // (published file id, user needs to accept the Workshop agreement, result)
        public event Action<ulong, bool, EResult> OnItemCreated;
        public event Action<ulong, bool, EResult> OnItemUpdated;

        private CallResult<CreateItemResult_t> itemCreatedResult;
        private CallResult<SubmitItemUpdateResult_t> itemUpdatedResult;
        private UGCUpdateHandle_t updateHandle;

        private SteamWorkshopUCG()
        {
            itemCreatedResult = CallResult<CreateItemResult_t>.Create((result, ioFailure) =>
            {
                OnItemCreated?.Invoke(result.m_nPublishedFileId.m_PublishedFileId, result.m_bUserNeedsToAcceptWorkshopLegalAgreement, result.m_eResult);
            });
            itemUpdatedResult = CallResult<SubmitItemUpdateResult_t>.Create((result, ioFailure) =>
            {
                OnItemUpdated?.Invoke(result.m_nPublishedFileId.m_PublishedFileId, result.m_bUserNeedsToAcceptWorkshopLegalAgreement, result.m_eResult);
            });
        }

        public void CreateItem()
        {
            itemCreatedResult.Set(SteamUGC.CreateItem(appId, EWorkshopFileType.k_EWorkshopFileTypeCommunity));
        }

        public void StartItemUpdate(ulong id)
        {
            updateHandle = SteamUGC.StartItemUpdate(appId, new PublishedFileId_t(id));
        }

        public bool SetItemTitle(string title)
        {
            return SteamUGC.SetItemTitle(updateHandle, title);
        }

        public bool SetItemDescription(string description)
        {
            return SteamUGC.SetItemDescription(updateHandle, description);
        }

        public bool SetItemVisibility(ERemoteStoragePublishedFileVisibility visibility)
        {
            return SteamUGC.SetItemVisibility(updateHandle, visibility);
        }

        public bool SetItemPreview(Texture2D preview)
        {
            string path = Path.Combine(Application.persistentDataPath, "WorkshopPreview.png");
            File.WriteAllBytes(path, preview.EncodeToPNG());
            return SteamUGC.SetItemPreview(updateHandle, path);
        }

        // Steam uploads a folder: the level file goes alone into a staging folder.
        public bool SetItemContent(string levelPath)
        {
            string folder = Path.Combine(Application.persistentDataPath, "WorkshopUpload");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            File.Copy(levelPath, Path.Combine(folder, Path.GetFileName(levelPath)));
            return SteamUGC.SetItemContent(updateHandle, folder);
        }

        public bool SetLevelTypeTag(LevelXML.LevelType levelType)
        {
            return SteamUGC.SetItemTags(updateHandle, new List<string> { levelType.ToString() });
        }

        public void SubmitItemUpdates()
        {
            itemUpdatedResult.Set(SteamUGC.SubmitItemUpdate(updateHandle, null));
        }

        // The .lvl files of every subscribed and installed item (none without Steam).
        public List<string> GetInstalledMaps()
        {
            List<string> maps = new List<string>();
            if (!SteamManager.Initialized)
            {
                return maps;
            }
            PublishedFileId_t[] items = new PublishedFileId_t[SteamUGC.GetNumSubscribedItems()];
            uint count = SteamUGC.GetSubscribedItems(items, (uint)items.Length);
            for (int i = 0; i < count; i++)
            {
                ulong size;
                string folder;
                uint timeStamp;
                if (SteamUGC.GetItemInstallInfo(items[i], out size, out folder, 1024, out timeStamp))
                {
                    maps.AddRange(Directory.GetFiles(folder, "*.lvl"));
                }
            }
            return maps;
        }
    }
}
