// Stand-in for MelonLoader, the mod loader: MelonMod's calls, MelonLogger printing to the console, and
// MelonPreferences with categories and typed entries saved to and loaded from UserData/MelonPreferences.cfg
// (MelonPreferences.FilePath points it elsewhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        /// <summary>
        /// The name is fixed here; MelonLoader takes it from the mod's MelonInfo attribute.
        /// </summary>
        public MelonLogger.Instance LoggerInstance { get; } = new MelonLogger.Instance("MimesisMap");
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string text) => Console.WriteLine("[" + _name + "] " + text);
        }

        public static void Msg(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; protected set; }
        public abstract void ResetToDefault();
        internal abstract string Text { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        private readonly T _default;

        internal MelonPreferences_Entry(string identifier, T value)
        {
            Identifier = identifier;
            _default = Value = value;
        }

        public T Value { get; set; }
        public override void ResetToDefault() => Value = _default;
        internal override string Text => Value is string || Value is Enum ? "\"" + Value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
            : Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public sealed class MelonPreferences_Category
    {
        private readonly Dictionary<string, string> _saved;
        internal readonly string Identifier;

        internal MelonPreferences_Category(string identifier, Dictionary<string, string> saved)
        {
            Identifier = identifier;
            _saved = saved;
        }

        public List<MelonPreferences_Entry> Entries { get; } = new();

        /// <summary>Takes the value saved in the file when there is one that reads as T, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
        {
            // display_name and description are ignored here; MelonLoader keeps them on the entry.
            T value = default_value;
            if (_saved.TryGetValue(identifier, out string raw))
            {
                try
                {
                    bool quoted = raw.Length >= 2 && raw[0] == '"' && raw[raw.Length - 1] == '"';
                    string s = quoted ? raw.Substring(1, raw.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\") : raw;
                    value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), s) : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception) { MelonLogger.Warning("Bad saved value for " + identifier + ": " + raw); }
            }
            var e = new MelonPreferences_Entry<T>(identifier, value);
            Entries.Add(e);
            return e;
        }
    }

    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();
        public static string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");

        /// <summary>A new category of that name replaces the old one, reading its saved values from the file.</summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            var saved = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                string section = null;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string l = line.Trim();
                    int eq = l.IndexOf('=');
                    if (l.StartsWith("[") && l.EndsWith("]")) section = l.Substring(1, l.Length - 2);
                    else if (section == identifier && eq > 0) saved[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
                }
            }
            // This replaces an existing category of the same name; MelonLoader returns the
            // existing one instead.
            Categories.RemoveAll(c => c.Identifier == identifier);
            var cat = new MelonPreferences_Category(identifier, saved);
            Categories.Add(cat);
            return cat;
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (MelonPreferences_Category c in Categories)
            {
                sb.Append('[').Append(c.Identifier).Append("]\n");
                foreach (MelonPreferences_Entry e in c.Entries) sb.Append(e.Identifier).Append(" = ").Append(e.Text).Append('\n');
            }
            string dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, sb.ToString());
        }
    }
}
