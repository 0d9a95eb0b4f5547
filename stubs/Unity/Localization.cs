// Stand-in for Unity's Localization package (string tables). One locale, English. Each table is a
// data file shipped with the app: Localization/<table name>.txt in the app's output folder, one
// "key<TAB>text" line per entry, with \n in the text for a line break.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10
    }
}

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

        /// <summary>The locale to use instead of the selected one (there is one locale, English).</summary>
        public Locale LocaleOverride { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(TableReference.TableCollectionName) || string.IsNullOrEmpty(TableEntryReference.Key);

        public string GetLocalizedString() =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, LocaleOverride);
    }

    /// <summary>
    /// A localized text asset: the file Localization/&lt;table&gt;/&lt;entry&gt;.txt in the app's output folder,
    /// loaded at the end of the frame.
    /// </summary>
    public class LocalizedAsset<TObject> where TObject : Object
    {
        public TableReference TableReference { get; set; }

        public TableEntryReference TableEntryReference { get; set; }

        /// <summary>
        /// Only TextAsset can load here, and any other type completes as Failed with a null Result;
        /// Unity loads any asset type from the asset table.
        /// </summary>
        public AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            AsyncOperationHandle<TObject> handle = new AsyncOperationHandle<TObject>();
            string path = Path.Combine(LocalizedStringDatabase.TablesFolder, TableReference.TableCollectionName ?? "", (TableEntryReference.Key ?? "") + ".txt");
            Engine.QueueSceneOperation(() =>
            {
                bool found = typeof(TObject) == typeof(TextAsset) && File.Exists(path);
                handle.Complete(found ? (TObject)(Object)new TextAsset(File.ReadAllText(path)) { name = TableEntryReference.Key } : null);
            });
            return handle;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>A load that completes later; a handler added after it completed runs at once.</summary>
    public class AsyncOperationHandle<TObject>
    {
        private Action<AsyncOperationHandle<TObject>> _completed;

        public AsyncOperationStatus Status { get; private set; }

        public TObject Result { get; private set; }

        public bool IsDone => Status != AsyncOperationStatus.None;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (IsDone) value(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Complete(TObject result)
        {
            Result = result;
            Status = result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Action<AsyncOperationHandle<TObject>> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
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

        /// <summary>
        /// Returns the stored text as is; Unity's formats it as a Smart String when the entry is
        /// marked smart.
        /// </summary>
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
        UseProjectSettings
    }

    public static class LocalizationSettings
    {
        private static readonly Locale English = new Locale { name = "English (en)", Identifier = new LocaleIdentifier { Code = "en" } };

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>
        /// Setting this raises nothing here, and no lookup reads it; in Unity a change raises
        /// SelectedLocaleChanged.
        /// </summary>
        public static Locale SelectedLocale { get; set; } = English;

        public static event Action<Locale> SelectedLocaleChanged;

        public static AvailableLocales AvailableLocales { get; } = new AvailableLocales(English);
    }

    public class AvailableLocales
    {
        internal AvailableLocales(Locale english) { Locales = new List<Locale> { english }; }

        public List<Locale> Locales { get; }

        public Locale GetLocale(SystemLanguage systemLanguage) => systemLanguage == SystemLanguage.English ? Locales[0] : null;
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        /// <summary>The folder the table files are read from: Localization/ in the app's output folder.</summary>
        public static string TablesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Localization");

        /// <summary>
        /// The locale is ignored, so every locale gets the same table from one file per name; Unity
        /// returns the table for the given locale.
        /// </summary>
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
