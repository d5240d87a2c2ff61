// Stand-in for MelonLoader, the mod loader that starts LumaLab inside the game and can't run here.
// It holds the mod base class, the MelonInfo attribute that names the mod, preferences kept in
// UserData/MelonPreferences.cfg under the working folder, and a logger that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;

        /// <summary>
        /// Keeps only the type; MelonLoader's attribute also exposes the name, version and author,
        /// which are dropped here.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
        }
    }

    public static class MelonPreferences
    {
        private static readonly string _filePath = Path.Combine("UserData", "MelonPreferences.cfg");
        private static readonly Dictionary<string, MelonPreferences_Category> _categories = new Dictionary<string, MelonPreferences_Category>();

        public static MelonPreferences_Category CreateCategory(string identifier)
        {
            var category = new MelonPreferences_Category(identifier);
            _categories[identifier] = category;
            return category;
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var category in _categories.Values)
            {
                lines.Add("[" + category.Identifier + "]");
                foreach (var entry in category.Entries)
                    lines.Add(entry.Key + " = " + Convert.ToString(entry.Value(), CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory("UserData");
            File.WriteAllLines(_filePath, lines);
        }

        internal static string Saved(string category, string identifier)
        {
            if (!File.Exists(_filePath))
                return null;

            string section = null;
            foreach (var line in File.ReadAllLines(_filePath))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("["))
                    section = text.Trim('[', ']');
                else if (section == category && equals > 0 && text.Substring(0, equals).Trim() == identifier)
                    return text.Substring(equals + 1).Trim();
            }
            return null;
        }
    }

    public sealed class MelonPreferences_Category
    {
        public readonly string Identifier;
        internal readonly List<KeyValuePair<string, Func<object>>> Entries = new List<KeyValuePair<string, Func<object>>>();

        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue)
        {
            string saved = MelonPreferences.Saved(Identifier, identifier);
            var entry = new MelonPreferences_Entry<T>
            {
                Value = saved == null ? defaultValue : (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)
            };
            Entries.Add(new KeyValuePair<string, Func<object>>(identifier, () => entry.Value));
            return entry;
        }
    }

    public sealed class MelonPreferences_Entry<T>
    {
        public T Value;
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Prints the bare text; MelonLoader's logger also adds a timestamp and the mod's name and
        /// writes to its log file.
        /// </summary>
        public static void Msg(string text)
        {
            Console.WriteLine(text);
        }
    }
}
