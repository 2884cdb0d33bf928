// Stand-in for Steamworks.NET's SteamManager script: Steam is on only when the host was started with --steam NAME.
using System.IO;
using UnityEngine;

public static class SteamManager {
    public static bool Initialized { get; private set; }
    internal static string PersonaName;

    // The host's side: the signed-in user's persona name, or null for no Steam client.
    public static void Init(string personaName) {
        PersonaName = personaName;
        Initialized = personaName != null;
    }

    // A folder under the user dir that stands in for Steam's servers.
    internal static string Folder(string name) {
        string folder = Path.Combine(Application.persistentDataPath, name);
        Directory.CreateDirectory(folder);
        return folder;
    }
}
