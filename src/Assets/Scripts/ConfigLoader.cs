using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using Steamworks;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// On Awake, loads the bundled game, trap preset and challenge data plus the user's settings
    /// into the static Config.
    /// </summary>
    public class ConfigLoader : MonoBehaviour
    {
        private static int currentConfigVersionNumber = 2;

        [SerializeField] private TextAsset gameConfigFile;
        [SerializeField] private TextAsset trapPresetsConfigFile;
        [SerializeField] private TextAsset challengeLevelsFile;
        private static string userFileName = "User.xml";

        void Awake()
        {
            XmlSerializer ser = new XmlSerializer(typeof(GameConfig));
            using (var configStream = GenerateStreamFromString(gameConfigFile.text))
            {
                Config.Game = (GameConfig) ser.Deserialize(configStream);
            }

            ser = new XmlSerializer(typeof(UserConfig));

            // Trap presets must load before user data: building any UserConfig runs
            // CustomGameSettings.ResetToDefault, which reads preset 0.
            ReadTrapPresets();
            ReadChallengeLevels();

            Debug.Log("Running Trapper's Delight version " + VersionNumber.Current);
            Debug.Log("Current date is " + System.DateTime.UtcNow.ToString());

            ReadUserData();
            ApplyUserConfig();
        }

        private void ReadChallengeLevels()
        {
            XmlSerializer ser = new XmlSerializer(typeof(ChallengeLevelsXML));
            using (var configStream = GenerateStreamFromString(challengeLevelsFile.text))
            {
                Config.ChallengeLevels = (ChallengeLevelsXML) ser.Deserialize(configStream);
            }
            // A StarRequirement of -1 becomes the stars available from all earlier levels. Levels
            // 0-1 give 1, 2-7 give 2, 8 and up give 3, plus 3 per finished group. A 10-level group
            // yields requirements 0,1,2,4,6,8,10,12,14,17, and the next group starts at 23.
            var currentStarCount = 0;
            for (int groupIndex = 0; groupIndex < Config.ChallengeLevels.Groups.Count; groupIndex++)
            {
                for (int levelIndex = 0;
                    levelIndex < Config.ChallengeLevels.Groups[groupIndex].Levels.Count;
                    levelIndex++)
                {
                    // Explicit requirements are kept and do not change the running count.
                    if (Config.ChallengeLevels.Groups[groupIndex].Levels[levelIndex].StarRequirement == -1)
                    {
                        Config.ChallengeLevels.Groups[groupIndex].Levels[levelIndex].StarRequirement = currentStarCount;
                    }

                    if (levelIndex < 2)
                    {
                        currentStarCount += 1;
                    }
                    else if (levelIndex > 7)
                    {
                        currentStarCount += 3;
                    }
                    else
                    {
                        currentStarCount += 2;
                    }
                }
                currentStarCount += 3;
            }
        }

        private void ReadTrapPresets()
        {
            XmlSerializer ser = new XmlSerializer(typeof(TrapPresetsConfig));
            using (var configStream = GenerateStreamFromString(trapPresetsConfigFile.text))
            {
                Config.TrapPresets = (TrapPresetsConfig) ser.Deserialize(configStream);
            }
            foreach (var trapPreset in Config.TrapPresets.Presets)
            {
                // Only logged; a first preset that is too short makes ResetToDefault throw later.
                if (trapPreset.Traps.Length != System.Enum.GetNames(typeof(TrapDefines.TrapType)).Length)
                {
                    Debug.LogError("ERROR: Trap Preset count mismatch for Preset " + trapPreset.Name);
                }
            }
        }

        /// <summary>
        /// Saves straight away so the resolution, version stamp and Steam name changes reach disk.
        /// </summary>
        private static void ApplyUserConfig()
        {
            AudioListener.volume = Config.User.Audio.SoundVolume;
            SaveUserSettings();
        }

        private static string GetUserPathString()
        {
            return Application.persistentDataPath + '/' + userFileName ;
        }

        private static void ReadUserData()
        {
            try
            {
                // The Steam Cloud copy wins over the local file when both exist.
                if (SteamCloudConfig.CloudConfigExists(userFileName))
                {
                    var configString = SteamCloudConfig.ReadCloudConfig(userFileName);
                    XmlSerializer getter = new XmlSerializer(typeof(UserConfig));
                    using (StringReader reader = new StringReader(configString))
                    {
                        Config.User = (UserConfig) getter.Deserialize(reader);
                    }

                }
                else if (File.Exists(ConfigLoader.GetUserPathString()))
                {
                    XmlSerializer getter = new XmlSerializer(typeof(UserConfig));
                    using (StreamReader reader = new StreamReader(ConfigLoader.GetUserPathString()))
                    {
                        Config.User = (UserConfig) getter.Deserialize(reader);
                    }
                }
                else
                {
                    Config.User = new UserConfig();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
                Debug.LogError("Exception when reading config - Resetting config... SORRY");
                // A failed deserialize never assigns, so an earlier Config.User survives;
                // otherwise defaults are used.
                if (Config.User == null)
                {
                    Config.User = new UserConfig();
                }
            }
            // These run on every path, including after a failed read.
            ConfigureResolution();
            ValidateConfig();
            UpdateConfigVersions();

            // override name with steam user name
            if (SteamManager.Initialized)
            {
                // Runs on every load, so a locally saved PlayerName is replaced whenever Steam is
                // up.
                Config.User.Player.PlayerName = SteamFriends.GetPersonaName();
            }
        }

        private static void ConfigureResolution()
        {
            // Covers the -1 defaults as well as any stored size under 1024x768.
            if (Config.User.Graphics.ScreenWidth < 1024 || Config.User.Graphics.ScreenHeight < 768)
            {
                Config.User.Graphics.ScreenWidth = Screen.currentResolution.width;
                Config.User.Graphics.ScreenHeight = Screen.currentResolution.height;
            }
            // Quality is passed unchecked as a QualitySettings level index.
            QualitySettings.SetQualityLevel(Config.User.Graphics.Quality, true);
            Screen.SetResolution(Config.User.Graphics.ScreenWidth, Config.User.Graphics.ScreenHeight,
                Config.User.Graphics.Fullscreen);
        }

        private static void ValidateConfig()
        {
			if (Config.User.Game.TrapsConfiguration.Length != System.Enum.GetNames(typeof(TrapDefines.TrapType)).Length)
            {
                // Resize drops surplus entries and pads new trap types with Off, the enum's first
                // value.
                System.Array.Resize(ref Config.User.Game.TrapsConfiguration, System.Enum.GetNames(typeof(TrapDefines.TrapType)).Length);
            }

			// Only when the list is empty; an existing shorter list is left as it is.
			if (Config.User.LocalPlayers.Players.Count == 0)
			{
				for (int i = 0; i < 4; i++)
				{
					var player = new PlayerConfig();
					player.PlayerName = "Guest " + (i+1);
					// Random.Range with ints excludes the upper bound, so each index stays within
					// its list.
					player.BodyColourIndex = Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
					player.HatColourIndex = Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
					player.HatDetailColourIndex = Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
                    player.SkinColourIndex = Random.Range(0, CustomisationOptions.Values.GetSkinColourCount());
                    player.HatTypeIndex = Random.Range(0, HatDefines.GetDefines().GetHatCountWithAchievementHats());
					Config.User.LocalPlayers.Players.Add(player);
				}
			}
        }

		

        public static void SaveUserSettings()
        {
            // Save settings to file
            XmlSerializer ser = new XmlSerializer(typeof(UserConfig));
            bool success = false;
            // Stamping the version here is what stops UpdateConfigVersions resetting again on the
            // next load.
            Config.User.Version = currentConfigVersionNumber;
            using (StringWriter sw = new StringWriter())
            {
                ser.Serialize(sw, Config.User);
                string configString = sw.GetStringBuilder().ToString();
                success = SteamCloudConfig.SaveCloudConfig(userFileName, configString);
            }
                // The local file is written whatever the cloud write returned.
                using (StreamWriter writer = new StreamWriter(ConfigLoader.GetUserPathString()))
                {
                    ser.Serialize(writer, Config.User);
                }
        }

        /// <summary>
        /// The writer is left undisposed because disposing it would close the returned stream.
        /// Position is rewound so reading starts at the beginning.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private static void UpdateConfigVersions()
        {
            // Only the trap configuration is reset; limits, times and levels in Game are kept.
            if (Config.User.Version != currentConfigVersionNumber)
            {
                Debug.Log("Config version number changed, resetting to default");
                Config.User.Game.ResetToDefault();
            }
        }
    }
}
