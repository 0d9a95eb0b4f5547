// Stand-in for Unity's Localization package (string tables). One locale, English. Each table is a
// data file shipped with the app: Localization/<table name>.txt in the app's output folder, one
// "key<TAB>text" line per entry, with \n in the text for a line break.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; internal set; }
    }

    public struct LocaleIdentifier
    {
        public string Code { get; internal set; }
    }

    public class LocalizedString
    {
        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public TableReference TableReference { get; set; }

        public TableEntryReference TableEntryReference { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(TableReference.TableCollectionName) || string.IsNullOrEmpty(TableEntryReference.Key);

        public string GetLocalizedString() =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };

        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };

        public override string ToString() => Key;
    }

    public class StringTableEntry
    {
        internal StringTableEntry(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; set; }

        public string GetLocalizedString() => Value;
    }

    public class StringTable : Object
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public string TableCollectionName { get; internal set; }

        public ICollection<StringTableEntry> Values => _entries.Values;

        public StringTableEntry GetEntry(string key) => key != null && _entries.TryGetValue(key, out StringTableEntry entry) ? entry : null;

        internal void Add(string key, string value) => _entries[key] = new StringTableEntry(key, value);
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior
    {
        UseProjectSettings,
        DontUseFallback,
        UseFallback
    }

    public static class LocalizationSettings
    {
        private static readonly Locale English = new Locale { name = "English (en)", Identifier = new LocaleIdentifier { Code = "en" } };

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static Locale SelectedLocale { get; set; } = English;
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        /// <summary>The folder the table files are read from: Localization/ in the app's output folder.</summary>
        public static string TablesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Localization");

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            string name = tableReference.TableCollectionName;
            if (name == null) return null;
            lock (_tables)
            {
                if (_tables.TryGetValue(name, out StringTable table)) return table;
                string path = Path.Combine(TablesFolder, name + ".txt");
                if (!File.Exists(path)) return null;
                table = new StringTable { name = name + "_en", TableCollectionName = name };
                foreach (string line in File.ReadAllLines(path))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) table.Add(line.Substring(0, tab), line.Substring(tab + 1).Replace("\\n", "\n"));
                }
                _tables[name] = table;
                return table;
            }
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings)
        {
            StringTableEntry entry = GetTable(tableReference, locale)?.GetEntry(tableEntryReference.Key);
            return entry != null ? entry.GetLocalizedString() : "No translation found for '" + tableEntryReference.Key + "' in " + tableReference.TableCollectionName;
        }
    }
}
