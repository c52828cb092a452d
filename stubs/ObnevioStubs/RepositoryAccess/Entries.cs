// Stand-in for the repository client's entries (folders, documents, shortcuts) and their field values, over RepositoryStore.
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The EntryType* members are the other spelling callers use.</summary>
    public enum EntryType
    {
        Folder = 0, Document = 1, Shortcut = 2, Error = 3,
        EntryTypeDocument = Document, EntryTypeShortcut = Shortcut
    }

    public enum EntryNameOption { GenerateUniqueNameAndAlias, GenerateUniqueNameOrError }

    public enum LockType { SharedExclusive }

    /// <summary>
    /// An entry read from the store. Changes (fields, template, delete) are kept here until Save;
    /// Create writes the new entry at once so that its id is known.
    /// </summary>
    public class EntryInfo : IDisposable
    {
        private StoreEntry entry;
        private bool deleted;

        internal EntryInfo(Session session)
        {
            Session = session;
        }

        public Session Session { get; }
        public int Id => entry?.Id ?? 0;
        public string Name => entry?.Name;
        public Guid Uuid => entry?.Uuid ?? Guid.Empty;
        public string Path { get; private set; }
        public string Creator => entry?.Creator;
        public string Owner => entry?.Owner;
        public string VolumeName => entry?.Volume;
        public string TemplateName => entry?.Template;
        public EntryType EntryType => entry?.Type ?? EntryType.Error;
        public bool IsNew => entry == null;
        public bool IsConnected => Session.IsConnected;
        public bool IsLocked { get; private set; }
        internal StoreEntry Stored => entry;

        /// <summary>Reads an entry (9001 when missing) and wraps it in the class make gives.</summary>
        internal static T Open<T>(Session session, Func<StoreData, StoreEntry> find, Func<StoreEntry, T> make) where T : EntryInfo
        {
            StoreData data = session.Store();
            StoreEntry e = find(data);
            if (e == null)
                throw new ObnevioRepositoryException(9001);
            T info = make(e);
            info.entry = e;
            info.Path = data.PathOf(e);
            return info;
        }

        /// <summary>Adds the entry under parent; a taken name gets " (2)", " (3)"... or fails with 9004.</summary>
        protected void Create(FolderInfo parent, string name, string volumeName, EntryNameOption option, EntryType type)
        {
            Session.Check();
            RepositoryStore.Update(d =>
            {
                StoreEntry folder = d.Entry(parent.Id);
                if (folder == null || folder.Type != EntryType.Folder)
                    throw new ObnevioRepositoryException(9001);
                if (volumeName != null && d.Volumes.Find(v => StoreData.Same(v.Name, volumeName)) == null)
                    throw new ObnevioRepositoryException(9001);
                string unique = name;
                for (int n = 2; d.Child(folder.Id, unique) != null; n++)
                {
                    if (option == EntryNameOption.GenerateUniqueNameOrError)
                        throw new ObnevioRepositoryException(9004);
                    unique = string.Format("{0} ({1})", name, n);
                }
                entry = d.Add(new StoreEntry
                {
                    Parent = folder.Id, Name = unique, Type = type, Volume = volumeName ?? folder.Volume,
                    Creator = Session.UserName, Owner = Session.UserName, Created = DateTime.Now, Uuid = Guid.NewGuid()
                });
                Path = d.PathOf(entry);
                return entry;
            });
        }

        public FolderInfo GetParentFolder() => Folder.GetFolderInfo(entry.Parent, Session);

        /// <summary>A multi-value field gives object[]; a time field gives a DateTime; an unset field gives null.</summary>
        public object GetFieldValue(string name)
        {
            FieldInfo field = Field.GetInfo(name, Session);
            StoreValue stored = entry.Values.Find(v => StoreData.Same(v.Name, name));
            return stored == null ? null : Value(field, stored, true);
        }

        private static object Value(FieldInfo field, StoreValue stored, bool timeAsDateTime)
        {
            object[] values = stored.Values.Select(s => field.FromStored(s, timeAsDateTime)).ToArray();
            return field.IsMultiValue ? values : values.FirstOrDefault();
        }

        /// <summary>A copy of the entry's values, typed by field (times as TimeOfDay).</summary>
        public FieldValueCollection GetFieldValues()
        {
            StoreData data = Session.Store();
            var values = new FieldValueCollection { TemplateName = entry.Template };
            foreach (StoreValue stored in entry.Values)
            {
                FieldInfo field = data.Field(stored.Name);
                if (field != null)
                    values.Set(field.Name, Value(field, stored, false), field.FieldType, stored.Rows?.ToList());
            }
            return values;
        }

        /// <summary>Replaces the whole field set; empty values are dropped.</summary>
        public void SetFieldValues(FieldValueCollection values)
        {
            StoreData data = Session.Store();
            var result = new List<StoreValue>();
            foreach (string name in values.FieldNames)
            {
                FieldInfo field = data.Field(name);
                if (field == null)
                    throw new ObnevioRepositoryException(9016);
                object value = values[name];
                var texts = (value as object[] ?? new[] { value }).Select(field.ToStored).Where(s => s != "").ToList();
                if (texts.Count > 1 && !field.IsMultiValue)
                    throw new ObnevioRepositoryException(9008);
                if (texts.Count > 0)
                    result.Add(new StoreValue { Name = field.Name, Values = texts, Rows = values.Rows(name)?.ToArray() });
            }
            entry.Values = result;
        }

        /// <summary>An empty name assigns no template (a document created without one).</summary>
        public void SetTemplate(string template, FieldValueCollection values, bool keepValues)
        {
            entry.Template = string.IsNullOrEmpty(template) ? null : Template.GetInfo(template, Session).Name;
            SetFieldValues(values);
        }

        public void RemoveTemplate()
        {
            entry.Template = null;
        }

        public void LockWithCheck(LockType lockType, object options)
        {
            Session.Check();
            IsLocked = true;
        }

        public void Delete()
        {
            deleted = true;
        }

        /// <summary>Writes the template and field values, or removes the entry and all below it after Delete.</summary>
        public void Save()
        {
            Session.Check();
            RepositoryStore.Update(d =>
            {
                StoreEntry stored = d.Entry(entry.Id);
                if (stored == null)
                    throw new ObnevioRepositoryException(9001);
                if (deleted)
                    d.Remove(entry.Id);
                stored.Template = entry.Template;
                stored.Values = entry.Values;
                return stored;
            });
        }

        public void Dispose()
        {
            IsLocked = false;
        }
    }

    public class FolderInfo : EntryInfo
    {
        public FolderInfo(Session session) : base(session) { }

        public void Create(FolderInfo parent, string name, EntryNameOption option)
        {
            Create(parent, name, null, option, EntryType.Folder);
        }
    }

    public class DocumentInfo : EntryInfo
    {
        public DocumentInfo(Session session) : base(session) { }

        public int PageCount => Stored?.Pages.Count ?? 0;

        public void Create(FolderInfo parent, string name, string volumeName, EntryNameOption option)
        {
            Create(parent, name, volumeName, option, EntryType.Document);
        }

        public void Create(FolderInfo parent, string name, EntryNameOption option)
        {
            Create(parent, name, null, option, EntryType.Document);
        }
    }

    public class ShortcutInfo : EntryInfo
    {
        internal ShortcutInfo(Session session) : base(session) { }

        public int TargetId => Stored.Target;
        public EntryType TargetType => Session.Store().Entry(TargetId)?.Type ?? EntryType.Error;
    }

    public static class Entry
    {
        public static EntryInfo GetEntryInfo(int id, Session session)
        {
            return EntryInfo.Open<EntryInfo>(session, d => d.Entry(id), e =>
                e.Type == EntryType.Folder ? new FolderInfo(session) : e.Type == EntryType.Document ? new DocumentInfo(session) : (EntryInfo)new ShortcutInfo(session));
        }
    }

    /// <summary>Folder lookups give a FolderInfo whatever the entry is; its EntryType tells.</summary>
    public static class Folder
    {
        public static FolderInfo GetFolderInfo(string path, Session session) => EntryInfo.Open(session, d => d.Find(path), e => new FolderInfo(session));

        public static FolderInfo GetFolderInfo(FolderInfo parent, string name, Session session) => EntryInfo.Open(session, d => d.Child(parent.Id, name), e => new FolderInfo(session));

        public static FolderInfo GetFolderInfo(int id, Session session) => EntryInfo.Open(session, d => d.Entry(id), e => new FolderInfo(session));
    }

    public static class Document
    {
        public static DocumentInfo GetDocumentInfo(int id, Session session) => EntryInfo.Open(session, d => d.Entry(id), e => new DocumentInfo(session));
    }

    public static class Shortcut
    {
        public static ShortcutInfo GetShortcutInfo(int id, Session session) => EntryInfo.Open(session, d => d.Entry(id), e => new ShortcutInfo(session));
    }

    /// <summary>
    /// Field values by case-insensitive name, in the order added. Rows are the group rows of a
    /// multi-value field; a field with no rows set reports [0].
    /// </summary>
    public class FieldValueCollection : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<Slot> items = new List<Slot>();

        public string TemplateName { get; set; }
        public int Count => items.Count;
        public IEnumerable<string> FieldNames => items.Select(i => i.Name).ToList();
        public object this[string name] => Find(name)?.Value;

        public bool ContainsField(string name) => Find(name) != null;

        public FieldType? GetFieldType(string name) => Find(name)?.Type;

        public List<int> GetFieldRowNumbers(string name)
        {
            Slot item = Find(name);
            return item == null ? null : item.Rows?.ToList() ?? new List<int> { 0 };
        }

        public void SetFieldRowNumbers(string name, List<int> rows)
        {
            Slot item = Find(name);
            if (item != null)
                item.Rows = rows?.ToList();
        }

        /// <summary>Sets the field's value, replacing any value it had.</summary>
        public void Add(string name, object value) => Set(name, value, null, null);

        public void Remove(string name) => items.RemoveAll(i => StoreData.Same(i.Name, name));

        /// <summary>Adds the values after the field's present ones, creating the field when missing.</summary>
        public void AppendValues(string name, object[] values)
        {
            Slot item = Find(name);
            object old = item?.Value;
            var all = old as object[] ?? (old == null || old as string == "" ? new object[0] : new[] { old });
            Set(name, all.Concat(values).ToArray(), item?.Type, item?.Rows);
        }

        internal List<int> Rows(string name) => Find(name)?.Rows;

        internal void Set(string name, object value, FieldType? type, List<int> rows)
        {
            Slot item = Find(name);
            if (item == null)
                items.Add(item = new Slot { Name = name });
            item.Value = value;
            item.Type = type ?? item.Type;
            item.Rows = rows;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.Select(i => new KeyValuePair<string, object>(i.Name, i.Value)).ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private Slot Find(string name) => items.Find(i => StoreData.Same(i.Name, name));

        private class Slot
        {
            public string Name;
            public object Value;
            public FieldType? Type;
            public List<int> Rows;
        }
    }
}
