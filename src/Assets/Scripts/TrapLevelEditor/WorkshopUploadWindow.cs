/*
 * Runs the level editor's Steam Workshop upload dialog. Enabling it saves the level, turns off
 * game input, captures a preview from a render texture, and reloads the description, visibility
 * and workshop id from a .cfg XML file stored next to the .lvl file. The upload button starts a
 * coroutine that asks for a new workshop item when the stored id is zero. It waits until the
 * creation callback supplies an id, then sets the title, description, visibility, preview, content
 * and tag, and submits. The created and updated callbacks from SteamWorkshopUCG are subscribed in
 * OnEnable and removed in OnDisable; they record the id, rewrite the .cfg and report the outcome
 * through a flashing banner.
 */
namespace com.lordelix.TIAD
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using DG.Tweening;
    using Steamworks;
    using UnityEngine;
    using UnityEngine.UI;

    public class WorkshopUploadWindow : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private Button uploadButton;

        [SerializeField]
        private Button tosButton;

        [SerializeField]
        private Dropdown visibilityDropdown;
        
        [SerializeField]
        private RawImage previewImage;
        
        [SerializeField]
        private Text levelNameLavel;
        
        [SerializeField]
        private InputField levelDescription;
        
        [SerializeField]
        private RenderTexture targetRenderTexture;

        [SerializeField]
        private GameObject loadingOverlay;

        [SerializeField]
        private Image errorBackground;

        [SerializeField]
        private Color errorStartColour, errorEndColour;

        [SerializeField]
        private Text errorText;
        #pragma warning restore 0649

        /// <summary>
        /// Zero means no workshop item exists yet. UploadCoroutine waits until this is nonzero, so
        /// the created callback setting it is what lets the upload continue. It is loaded from and
        /// saved to the .cfg file.
        /// </summary>
        private ulong activeWorkshopId;

        public void Start() 
        {
            this.uploadButton.onClick.AddListener(this.StartUploadProcess);
            this.tosButton.onClick.AddListener(this.ShowTermsOfService);

            this.visibilityDropdown.ClearOptions();
            // The order of these options must match the indices that UploadCoroutine maps (0
            // public, 1 friends, 2 private), because the dropdown index is also what the .cfg
            // stores as Visibility.
            var options = new List<string> { LocalisationManager.GetLocalisedString("level_editor_upload_level_visibility_public") , LocalisationManager.GetLocalisedString("level_editor_upload_level_visibility_friends"), LocalisationManager.GetLocalisedString("level_editor_upload_level_visibility_private") };
            this.visibilityDropdown.AddOptions(options);
            this.visibilityDropdown.RefreshShownValue();
        }

        private void OnItemCreatedCallback(ulong id, bool needsLegal, EResult result) 
        {
            // Storing the id releases the WaitUntil in UploadCoroutine. On a non-OK result the
            // coroutine is stopped below, so it does not go on to update this item.
            this.activeWorkshopId = id;
            Debug.Log("Workshop item created " + id + " - needs legal - " + needsLegal + " - EResult - " + result);

            string levelFileName = LevelGeneration.CurrentLevelFilePath;
            string configFileName = levelFileName.Replace(".lvl", ".cfg");
            // Writing the .cfg right away means a later OnEnable reloads this id and updates the
            // existing item instead of creating another one.
            this.SaveDataToXML(configFileName);

            if (needsLegal) 
            {
                this.SetErrorText("You need to agree to the Steam Workshop agreement.");
            }

            if (result != EResult.k_EResultOK) 
            {
                this.uploadButton.enabled = true;
                // Stops UploadCoroutine, which may still be waiting for a nonzero id.
                this.StopAllCoroutines();
                this.loadingOverlay.SetActive(false);

                switch (result) 
                {
                    case EResult.k_EResultNotLoggedOn:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_not_logged_in_steam"));
                    break;

                    case EResult.k_EResultInsufficientPrivilege:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_insufficient_privileges"));
                    break;

                    case EResult.k_EResultTimeout:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_time_out"));
                    break;

                    case EResult.k_EResultFileNotFound:
                        // With the id set back to zero, the next UploadCoroutine calls CreateItem
                        // again instead of updating this id. The .cfg was written above with the
                        // old id, so it still holds that value until the next save.
                        this.activeWorkshopId = 0;
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_file_not_found"));
                    break;

                    default:
                        this.SetErrorText("CODE " + result.ToString());
                    break;
                }
            }
        }

        private void OnItemUpdatedCallback(ulong id, bool needsLegal, EResult result) 
        {
            this.activeWorkshopId = id;
            Debug.Log("Workshop item updated " + id + " - needs legal - " + needsLegal + " - EResult - " + result);
            
            // A submit ends here whatever the result, so the button and overlay are restored
            // before the outcome is reported.
            this.uploadButton.enabled = true;
            this.loadingOverlay.SetActive(false);

            string levelFileName = LevelGeneration.CurrentLevelFilePath;
            string configFileName = levelFileName.Replace(".lvl", ".cfg");
            this.SaveDataToXML(configFileName);

            if (needsLegal) 
            {
                this.SetErrorText("You need to agree to the Steam Workshop agreement.");
            }

            // On success the achievement is unlocked, the overlay opens the item's community page
            // built from its id, and the success banner is shown.
            if (result == EResult.k_EResultOK) 
            {
                statistics.SteamStats.Instance.UnlockAchievement(statistics.SteamStats.AchievementType.UPLOAD_TO_WORKSHOP);
                SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + id.ToString());
                this.ShowSuccessMessage();
            }
            else 
            {
                switch (result) 
                {
                    case EResult.k_EResultNotLoggedOn:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_not_logged_in_steam"));
                    break;

                    case EResult.k_EResultInsufficientPrivilege:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_insufficient_privileges"));
                    break;

                    case EResult.k_EResultTimeout:
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_time_out"));
                    break;

                    case EResult.k_EResultFileNotFound:
                        this.activeWorkshopId = 0;
                        this.SetErrorText(LocalisationManager.GetLocalisedString("level_editor_upload_error_file_not_found"));
                    break;

                    default:
                        this.SetErrorText("CODE " + result.ToString());
                    break;
                }
            }
        }

        private void StartUploadProcess() 
        {
            this.StartCoroutine(this.UploadCoroutine());
        }

        private IEnumerator UploadCoroutine() 
        {
            this.ClearError();
            this.uploadButton.enabled = false;
            this.loadingOverlay.SetActive(true);

            string path = LevelGeneration.CurrentLevelFilePath;
            string configPath = path.Replace(".lvl", ".cfg");
            
            // The .cfg is saved before anything is sent, so the current description and visibility
            // persist even if the upload fails.
            this.SaveDataToXML(configPath);

            // If this is a new upload, create a new file slot
            if (this.activeWorkshopId == 0) 
            {
                // CreateItem gives no id directly; the id arrives later through
                // OnItemCreatedCallback, which the WaitUntil below depends on.
                SteamWorkshopUCG.Instance.CreateItem();
            }

            // Wait for workshop file creation to complete
            yield return new WaitUntil(() => this.activeWorkshopId != 0);

            Debug.Log("Uploading file with workshop ID" + this.activeWorkshopId);

            // Private is the fallback if the dropdown value is outside 0 to 2.
            ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
            switch (this.visibilityDropdown.value) 
            {
                case 0:
                    visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
                break;

                case 1:
                    visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityFriendsOnly;
                break;

                case 2:
                    visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
                break;
            }

            // StartItemUpdate must come before the setters, which all apply to this pending
            // update. The result of SubmitItemUpdates arrives in OnItemUpdatedCallback, which ends
            // the loading state.
            SteamWorkshopUCG.Instance.StartItemUpdate(this.activeWorkshopId);
            // Every setter runs even after one fails, so the log lists all failures. Any failure
            // skips the submit and gives the button back.
            bool failed = false;
            if (!SteamWorkshopUCG.Instance.SetItemDescription(this.levelDescription.text)) 
            {
                Debug.LogError("Setting Workshop Item Description failed!");
                failed = true;
            }        
            // The title is the level file name without its folder or extension; for example,
            // "levels/Maze.lvl" becomes "Maze".
            if (!SteamWorkshopUCG.Instance.SetItemTitle(Path.GetFileNameWithoutExtension(LevelGeneration.CurrentLevelFilePath))) 
            {
                Debug.LogError("Setting Workshop Item Title failed!");
                failed = true;
            }        
            if (!SteamWorkshopUCG.Instance.SetItemVisibility(visibility)) 
            {
                failed = true;
                Debug.LogError("Setting Workshop Item Visibility failed!");
            }
            // The cast relies on the preview texture being the Texture2D created in OnEnable.
            if (!SteamWorkshopUCG.Instance.SetItemPreview((Texture2D)this.previewImage.texture)) 
            {
                Debug.LogError("Setting Workshop Item Preview failed!");
                failed = true;
            }
            if (!SteamWorkshopUCG.Instance.SetItemContent(path)) 
            {
                Debug.LogError("Setting Workshop Item Content failed!");
                failed = true;
            }
            if (!SteamWorkshopUCG.Instance.SetLevelTypeTag(EditorMetaData.CurrentLevelType)) 
            {
                Debug.LogError("Setting Workshop Item Content failed!");
                failed = true;
            }
            
            if (!failed) 
            {
                 SteamWorkshopUCG.Instance.SubmitItemUpdates();
            }
            else 
            {
                this.loadingOverlay.SetActive(false);
                this.uploadButton.enabled = true;
            }
        }

        /// <summary>
        /// Serializes the dropdown index, the full level path as Name, the description and the
        /// current workshop id into configPath, overwriting any existing file. Errors are logged
        /// rather than thrown, so callers carry on.
        /// </summary>
        private void SaveDataToXML(string configPath) 
        {
            // Save additional config in xml
            WorkshopLevelConfig data = new WorkshopLevelConfig();
            data.Level.Visibility = this.visibilityDropdown.value;
            data.Level.Name = LevelGeneration.CurrentLevelFilePath;
            data.Level.Description = this.levelDescription.text;
            data.Level.WorkshopID = this.activeWorkshopId;

            try 
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WorkshopLevelConfig));
                using (StreamWriter writer = new StreamWriter(configPath)) 
                {
                    serializer.Serialize(writer, data);
                }
            }
            catch (Exception ex) 
            {
                Debug.LogError("Error saving workshop data for level. " + ex.ToString());
            }
        }

        public void OnEnable() 
        {
            SteamWorkshopUCG.Instance.OnItemCreated += this.OnItemCreatedCallback;
            SteamWorkshopUCG.Instance.OnItemUpdated += this.OnItemUpdatedCallback;

            // The level is written to disk before the window reads CurrentLevelFilePath and its
            // .cfg below. Game input stays off until OnDisable or OnDestroy turns it back on.
            LevelGeneration.Instance.SaveLevelToDisk();
            
            GameInput.DisableInput();

            // Get preview image from screenshots
            RenderTexture.active = this.targetRenderTexture;
            // ReadPixels copies from RenderTexture.active, so the assignment above must come
            // first. Apply pushes the pixels into the texture. OnDisable destroys this texture,
            // and each enable creates a new one.
            Texture2D screenshot = new Texture2D(this.targetRenderTexture.width, this.targetRenderTexture.height);
            screenshot.ReadPixels(new Rect(0, 0, this.targetRenderTexture.width, this.targetRenderTexture.height), 0, 0); 
            screenshot.Apply();
            
            this.ClearError();
            this.previewImage.texture = screenshot;
            this.levelNameLavel.text = "<color=#ffffff>" + Path.GetFileNameWithoutExtension(LevelGeneration.CurrentLevelFilePath) + "</color>";
            this.loadingOverlay.SetActive(false);
            
            // Load data from xml if it exists
            string levelFileName = LevelGeneration.CurrentLevelFilePath;
            // Replace changes every ".lvl" in the path; for example, "levels/Maze.lvl" becomes
            // "levels/Maze.cfg".
            string configFileName = levelFileName.Replace(".lvl", ".cfg");

            try
            {
                if (File.Exists(configFileName))
                {
                    // Use XmlSerializer 
                    XmlSerializer ser = new XmlSerializer(typeof(WorkshopLevelConfig));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // A null XmlResolver stops the reader from fetching external resources, such
                    // as DTDs, that the file refers to.
                    settings.XmlResolver = null;

                    using (StreamReader reader = new StreamReader(configFileName))
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        var data = ser.Deserialize(xmlReader) as WorkshopLevelConfig;

                        if (data != null)
                        {
                            this.levelDescription.text = data.Level.Description;
                            this.visibilityDropdown.value = data.Level.Visibility;
                            this.activeWorkshopId = data.Level.WorkshopID;
                        }
                    }
                }
                else
                {
                     // Without a .cfg, the description and id are reset so values from a
                     // previously opened level do not carry over. The visibility keeps its last
                     // selection.
                     this.levelDescription.text = string.Empty;
                     this.activeWorkshopId = 0;
                }
            }
            catch (Exception ex)
            {
                // On a read failure, the fields keep whatever values were already set before the
                // exception.
                Debug.LogError("Error reading workshop data for level. " + ex.ToString());
            }
        }

        private void OnDisable() 
        {
            SteamWorkshopUCG.Instance.OnItemCreated -= this.OnItemCreatedCallback;
            SteamWorkshopUCG.Instance.OnItemUpdated -= this.OnItemUpdatedCallback;    
            Destroy(this.previewImage.texture);

            GameInput.EnableInput();
        }

        private void OnDestroy() 
        {
            // Turns input back on if the window is destroyed while its object is still active.
            if (this.gameObject.activeSelf) 
            {   
                GameInput.EnableInput();
            }
        }

        private void ShowTermsOfService() 
        {
            SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        private void ClearError() 
        {
            this.errorText.text = string.Empty;
            this.errorBackground.gameObject.SetActive(false);
            this.errorBackground.color = this.errorStartColour;
        }

        private void SetErrorText(string text) 
        {
            this.errorBackground.gameObject.SetActive(true);
            this.errorText.text = text;
            this.errorBackground.color = this.errorStartColour;
            // Fades from the start colour to the end colour in 0.5 seconds. Four yoyo loops make
            // two full flashes over 2 seconds, ending on errorStartColour.
            this.errorBackground.DOColor(this.errorEndColour, 0.5f).SetLoops(4, LoopType.Yoyo);
        }

        private void ShowSuccessMessage() 
        {
            // Reuses the error banner and its flash to show the success text.
            this.errorBackground.gameObject.SetActive(true);
            this.errorText.text = LocalisationManager.GetLocalisedString("level_editor_upload_level_upload_successful");
            this.errorBackground.color = this.errorStartColour;
            this.errorBackground.DOColor(this.errorEndColour, 0.5f).SetLoops(4, LoopType.Yoyo);
        }
    }
}
