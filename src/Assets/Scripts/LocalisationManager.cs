// The game's texts: "key=text" lines from Resources/Strings; a missing key gives the key itself.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class LocalisationManager
    {
        private static Dictionary<string, string> strings;

        public static string GetLocalisedString(string key)
        {
            if (strings == null)
            {
                strings = new Dictionary<string, string>();
                foreach (string line in Resources.Load<TextAsset>("Strings").text.Split('\n'))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        strings[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
                    }
                }
            }
            string text;
            return strings.TryGetValue(key, out text) ? text : key;
        }

        // An enum value as a key part in snake case: ReturningToHost gives returning_to_host.
        public static string ToKey(Enum value)
        {
            return Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", "_").ToLowerInvariant();
        }
    }
}
