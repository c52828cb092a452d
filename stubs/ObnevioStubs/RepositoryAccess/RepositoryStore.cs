// Stand-in for the repository server's storage: one XML file in a folder, shared by this library and the web-access server stand-in.
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;
    using Obnevio.RepositoryAccess.Common;

    /// <summary>
    /// The one repository store. Every read and write loads the file afresh under a lock that holds
    /// across threads (monitor) and processes (a byte lock on "repository.xml.lock").
    /// </summary>
    public static class RepositoryStore
    {
        public const string FileName = "repository.xml";
        private static readonly object sync = new object();
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(StoreData));
        [ThreadStatic] private static int depth;
        private static string folder;

        /// <summary>
        /// The store folder: set here, else appSettings "RepositoryStore", else the environment
        /// variable OBNEVIO_REPOSITORY_STORE, else LocalApplicationData\Obnevio\RepositoryStore.
        /// </summary>
        public static string Folder
        {
            get
            {
                if (string.IsNullOrEmpty(folder))
                    folder = Setting("RepositoryStore", "OBNEVIO_REPOSITORY_STORE")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obnevio", "RepositoryStore");
                return folder;
            }
            set { folder = value; }
        }

        public static string FilePath => Path.Combine(Folder, FileName);

        /// <summary>Reads an appSettings key, else an environment variable; null when neither is set.</summary>
        public static string Setting(string appSettingsKey, string environmentVariable)
        {
            string value = ConfigurationManager.AppSettings[appSettingsKey];
            if (string.IsNullOrEmpty(value))
                value = Environment.GetEnvironmentVariable(environmentVariable);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>Holds the store lock until disposed. Nested calls on one thread share the outer lock.</summary>
        public static IDisposable Lock()
        {
            Monitor.Enter(sync);
            if (depth++ > 0)
                return new Releaser(null);
            FileStream stream = null;
            try
            {
                Directory.CreateDirectory(Folder);
                stream = new FileStream(FilePath + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                for (int i = 0; ; i++)
                {
                    try
                    {
                        stream.Lock(0, 1);
                        return new Releaser(stream);
                    }
                    catch (IOException) when (i < 500)
                    {
                        Thread.Sleep(20);
                    }
                }
            }
            catch
            {
                stream?.Dispose();
                depth--;
                Monitor.Exit(sync);
                throw;
            }
        }

        /// <summary>Loads the store; a missing file gives a new store with the root folder and one volume.</summary>
        public static StoreData Load()
        {
            using (Lock())
            {
                if (!File.Exists(FilePath))
                    return StoreData.CreateDefault();
                using (var stream = File.OpenRead(FilePath))
                    return (StoreData)serializer.Deserialize(stream);
            }
        }

        public static void Save(StoreData data)
        {
            using (Lock())
            using (var stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
                serializer.Serialize(stream, data);
        }

        /// <summary>Loads, changes and saves the store as one step under the lock.</summary>
        public static T Update<T>(Func<StoreData, T> writer)
        {
            using (Lock())
            {
                StoreData data = Load();
                T result = writer(data);
                Save(data);
                return result;
            }
        }

        private sealed class Releaser : IDisposable
        {
            private FileStream stream;

            public Releaser(FileStream stream)
            {
                this.stream = stream;
            }

            public void Dispose()
            {
                if (stream != null)
                {
                    stream.Unlock(0, 1);
                    stream.Dispose();
                }
                depth--;
                Monitor.Exit(sync);
            }
        }
    }

    /// <summary>The whole repository as stored in the XML file.</summary>
    [XmlRoot("Repository")]
    public class StoreData
    {
        [XmlAttribute] public string Name = "Repository", Server = "localhost", LfdsAddress = "", LfdsRealm = "";
        [XmlAttribute] public int NextId = 2, Counter;
        [XmlElement("User")] public List<StoreUser> Users = new List<StoreUser>();
        [XmlElement("Entry")] public List<StoreEntry> Entries = new List<StoreEntry>();
        [XmlElement("Field")] public List<FieldInfo> Fields = new List<FieldInfo>();
        [XmlElement("Template")] public List<TemplateInfo> Templates = new List<TemplateInfo>();
        [XmlElement("Volume")] public List<VolumeInfo> Volumes = new List<VolumeInfo>();
        [XmlElement("Tag")] public List<LocalizedItem> Tags = new List<LocalizedItem>();
        [XmlElement("LinkType")] public List<LocalizedItem> LinkTypes = new List<LocalizedItem>();
        [XmlElement("BusinessProcess")] public List<BusinessProcessInfo> BusinessProcesses = new List<BusinessProcessInfo>();
        [XmlElement("ProcessStart")] public List<StoreProcessStart> ProcessStarts = new List<StoreProcessStart>();

        public static StoreData CreateDefault()
        {
            var data = new StoreData();
            data.Entries.Add(new StoreEntry { Id = 1, Name = "", Type = EntryType.Folder, Volume = "DEFAULT", Created = DateTime.Now, Uuid = Guid.NewGuid() });
            data.Volumes.Add(new VolumeInfo { Name = "DEFAULT" });
            return data;
        }

        public static bool Same(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

        public StoreEntry Entry(int id) => Entries.Find(e => e.Id == id);

        public StoreEntry Child(int parent, string name) => Entries.Find(e => e.Parent == parent && e.Id != parent && Same(e.Name, name));

        public FieldInfo Field(string name) => Fields.Find(f => Same(f.Name, name));

        public TemplateInfo Template(string name) => Templates.Find(t => Same(t.Name, name));

        public StoreUser User(string name) => Users.Find(u => Same(u.Name, name));

        /// <summary>The user's SID: the stored one, else one made from the user's place in the list.</summary>
        public string SidOf(StoreUser user) => string.IsNullOrEmpty(user.Sid) ? "S-1-5-21-0-0-0-" + (1000 + Users.IndexOf(user)) : user.Sid;

        /// <summary>"\" for the root, "\A\B" below it.</summary>
        public string PathOf(StoreEntry entry)
        {
            string path = "";
            for (StoreEntry e = entry; e != null && e.Id != 1; e = Entry(e.Parent))
                path = "\\" + e.Name + path;
            return path.Length == 0 ? "\\" : path;
        }

        /// <summary>Finds an entry by a "\"-separated path from the root; null when a part is missing.</summary>
        public StoreEntry Find(string path)
        {
            StoreEntry e = Entry(1);
            foreach (string part in (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                if ((e = Child(e.Id, part)) == null)
                    return null;
            return e;
        }

        public StoreEntry Add(StoreEntry entry)
        {
            entry.Id = NextId++;
            Entries.Add(entry);
            return entry;
        }

        /// <summary>Removes an entry with everything below it.</summary>
        public void Remove(int id)
        {
            foreach (StoreEntry child in Entries.Where(e => e.Parent == id && e.Id != id).ToList())
                Remove(child.Id);
            Entries.RemoveAll(e => e.Id == id);
        }
    }

    public class StoreUser
    {
        /// <summary>Ticket: the token accepted for SAML or cloud sign-in (Ticket, CloudTicket) instead of a password.</summary>
        [XmlAttribute] public string Name, Password, Ticket, Sid;
        [XmlAttribute] public FeatureRights Rights;
        [XmlElement("Attribute")] public List<StoreAttribute> Attributes = new List<StoreAttribute>();
    }

    public class StoreAttribute
    {
        [XmlAttribute] public string Key, Value;
    }

    public class StoreEntry
    {
        internal static readonly string[] TypeNames = { "Folder", "Document", "Shortcut", "Error" };
        /// <summary>Target: a shortcut's target id. FileType: extension or MIME type of the electronic file.</summary>
        [XmlAttribute] public int Id, Parent, Target;
        [XmlAttribute] public string Name, Template, Volume, Creator, Owner, FileType;
        [XmlAttribute] public DateTime Created;
        [XmlAttribute] public Guid Uuid;
        [XmlIgnore] public EntryType Type;
        public byte[] ElectronicFile;
        [XmlElement("Page")] public List<StorePage> Pages = new List<StorePage>();
        [XmlElement("Value")] public List<StoreValue> Values = new List<StoreValue>();

        [XmlAttribute("Type")]
        public string TypeName
        {
            get { return TypeNames[(int)Type]; }
            set { Type = (EntryType)Enum.Parse(typeof(EntryType), value, true); }
        }
    }

    public class StorePage
    {
        [XmlAttribute] public string Text;
        public byte[] Image;
    }

    /// <summary>One field's values as invariant text (see FieldInfo.FromStored/ToStored); Rows are the group rows of a multi-value field.</summary>
    public class StoreValue
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public int[] Rows;
        [XmlElement("V")] public List<string> Values = new List<string>();
    }

    public class StoreProcessStart
    {
        [XmlAttribute] public int Process, Entry;
        [XmlAttribute] public string User;
        [XmlAttribute] public DateTime Time;
        [XmlElement("Parameter")] public List<StoreAttribute> Parameters = new List<StoreAttribute>();
    }

    public class StoreName
    {
        [XmlAttribute] public string Culture, Text;
    }

    /// <summary>A named object with localised names (culture=text).</summary>
    public class LocalizedItem
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Localized")] public List<StoreName> Names = new List<StoreName>();
    }

    public class VolumeInfo : LocalizedItem { }

    public class TemplateField
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public int Group;
    }

    public interface ITemplateInfo
    {
        string Name { get; }
    }

    public class TemplateInfo : LocalizedItem, ITemplateInfo
    {
        [XmlElement("Member")] public List<TemplateField> Members = new List<TemplateField>();
        [XmlIgnore] public IEnumerable<FieldInfo> Fields { get; internal set; }

        /// <summary>0 when the field is in no group.</summary>
        public int GetFieldGroupId(string field) => Members.Find(m => StoreData.Same(m.Name, field))?.Group ?? 0;
    }

    public interface IFieldInfo
    {
        string Name { get; }
        FieldType FieldType { get; }
    }

    /// <summary>A field definition; also converts values between their stored text and their .NET type.</summary>
    public class FieldInfo : LocalizedItem, IFieldInfo
    {
        private static readonly string[] TypeNames = { "String", "Date", "Time", "DateTime", "ShortInteger", "LongInteger", "Number", "Currency", "Blob", "List" };
        private const string TimeFormat = "HH':'mm':'ss'.'fff";
        // Keeps the wall-clock value of "r" text ("... GMT") and of text without a zone.
        private const DateTimeStyles Utc = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;

        [XmlIgnore] public FieldType FieldType { get; set; }
        [XmlAttribute] public FieldFormat Format { get; set; }
        [XmlAttribute] public string Currency { get; set; }
        [XmlAttribute] public string FormatPattern { get; set; }
        /// <summary>A regex for strings, a comparison expression for numbers.</summary>
        [XmlAttribute] public string Constraint { get; set; }
        [XmlAttribute] public string ConstraintError { get; set; }
        [XmlAttribute("Default")] public string DefaultText { get; set; }
        [XmlAttribute] public bool IsMultiValue { get; set; }
        [XmlAttribute] public bool IsRequired { get; set; }
        /// <summary>Negative means no limit.</summary>
        [XmlAttribute] public int Length { get; set; } = -1;

        [XmlAttribute("Type")]
        public string TypeName
        {
            get { return TypeNames[(int)FieldType]; }
            set { FieldType = (FieldType)Enum.Parse(typeof(FieldType), value, true); }
        }

        public object DefaultValue => string.IsNullOrEmpty(DefaultText) ? null : FromStored(DefaultText, false);

        /// <summary>Stored text to value. A time is a TimeOfDay, or a DateTime (on 0001-01-01) when asked.</summary>
        public object FromStored(string text, bool timeAsDateTime)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (FieldType)
            {
                case FieldType.Date:
                case FieldType.DateTime:
                    return DateTime.Parse(text, inv, DateTimeStyles.RoundtripKind);
                case FieldType.Time:
                    TimeSpan time = DateTime.ParseExact(text, TimeFormat, inv).TimeOfDay;
                    return timeAsDateTime ? DateTime.MinValue + time : (object)new TimeOfDay(time);
                case FieldType.ShortInteger:
                    return int.Parse(text, inv);
                case FieldType.LongInteger:
                    return long.Parse(text, inv);
                case FieldType.Number:
                    return double.Parse(text, inv);
                case FieldType.Currency:
                    return decimal.Parse(text, inv);
                case FieldType.Blob:
                    return Convert.FromBase64String(text);
                default:
                    return text;
            }
        }

        /// <summary>
        /// A value, or the text a caller hands over (dates as "r", times as "HH:mm:ss[.fff]"), to
        /// stored text; "" or null gives "". A value that does not fit the type throws 9008.
        /// </summary>
        public string ToStored(object value)
        {
            if (value == null || value as string == "")
                return "";
            CultureInfo inv = CultureInfo.InvariantCulture;
            string text = value as string;
            try
            {
                switch (FieldType)
                {
                    case FieldType.Date:
                        return (text != null ? DateTime.Parse(text, inv, Utc) : Convert.ToDateTime(value)).Date.ToString("yyyy'-'MM'-'dd", inv);
                    case FieldType.DateTime:
                        return (text != null ? DateTime.Parse(text, inv, Utc) : Convert.ToDateTime(value)).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", inv);
                    case FieldType.Time:
                        TimeSpan time = value is TimeOfDay t ? t.ToDateTime(DateTime.MinValue).TimeOfDay
                            : value is DateTime d ? d.TimeOfDay : TimeSpan.Parse(text, inv);
                        return (DateTime.MinValue + time).ToString(TimeFormat, inv);
                    case FieldType.ShortInteger:
                        return Convert.ToInt32(value, inv).ToString(inv);
                    case FieldType.LongInteger:
                        return Convert.ToInt64(value, inv).ToString(inv);
                    case FieldType.Number:
                        return Convert.ToDouble(value, inv).ToString("R", inv);
                    case FieldType.Currency:
                        return Convert.ToDecimal(value, inv).ToString(inv);
                    case FieldType.Blob:
                        return text ?? Convert.ToBase64String((byte[])value);
                    default:
                        text = Convert.ToString(value, inv);
                        if (Length >= 0 && text.Length > Length)
                            throw new FormatException();
                        return text;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new ObnevioRepositoryException(9008);
            }
        }
    }
}
