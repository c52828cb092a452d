// Stand-in for the repository client's metadata: templates, fields, volumes, tags, link types and their localised names, over RepositoryStore.
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The aliases are the other spellings callers use for the same types.</summary>
    public enum FieldType
    {
        String = 0, Date = 1, Time = 2, DateTime = 3, ShortInteger = 4, LongInteger = 5, Number = 6, Currency = 7, Blob = 8, List = 9,
        Timestamp = DateTime, Integer = ShortInteger, Long = LongInteger, Double = Number
    }

    public enum FieldFormat
    {
        None = 0, Custom = 1, ShortDate = 2, LongDate = 3, ShortDateTime = 4, LongDateTime = 5,
        ShortTime = 6, LongTime = 7, GeneralNumber = 8, Currency = 9, Percent = 10, Scientific = 11
    }

    [Flags]
    public enum VolumeReaderOptions { IncludeFolders = 1, IncludeDatabases = 2, IncludeUsers = 4 }

    public class PropValue
    {
        public string Namespace, Name, Value;
    }

    public class PropStat
    {
        public string Status;
        public IEnumerable<PropValue> Props;
    }

    public class PropResponse
    {
        public string Href;
        public IList<PropStat> PropStat;

        /// <summary>
        /// One response per object: Href "&lt;repository&gt;/%2BLF/&lt;kind&gt;&lt;name&gt;" (URL-encoded),
        /// each requested property holding "culture=localised name" lines.
        /// </summary>
        internal static List<PropResponse> For(Session session, Func<StoreData, IEnumerable<LocalizedItem>> items, string kind, List<PropValue> props)
        {
            StoreData data = session.Store();
            string repository = Uri.EscapeDataString(data.Name);
            return items(data).Select(item => new PropResponse
            {
                Href = repository + "/%2BLF/" + kind + Uri.EscapeDataString(item.Name),
                PropStat = new List<PropStat>
                {
                    new PropStat
                    {
                        Status = "HTTP/1.1 200 OK",
                        Props = props.Select(p => new PropValue
                        {
                            Namespace = p.Namespace, Name = p.Name,
                            Value = string.Join("\r\n", item.Names.Select(n => n.Culture + "=" + n.Text))
                        }).ToList()
                    }
                }
            }).ToList();
        }

        internal static List<PropValue> NameProperty => new List<PropValue> { new PropValue { Namespace = "http://obnevio.com/namespaces/cr/fields/", Name = "LF:Name" } };
    }

    public static class Template
    {
        /// <summary>9015 when the template does not exist.</summary>
        public static TemplateInfo GetInfo(string name, Session session) => GetInfo(name, true, session);

        public static TemplateInfo GetInfo(string name, bool withFields, Session session)
        {
            StoreData data = session.Store();
            TemplateInfo template = data.Template(name);
            if (template == null)
                throw new ObnevioRepositoryException(9015);
            return Complete(template, data);
        }

        private static TemplateInfo Complete(TemplateInfo template, StoreData data)
        {
            template.Fields = template.Members.Select(m => data.Field(m.Name)).Where(f => f != null).ToList();
            return template;
        }

        public static IEnumerable<ITemplateInfo> EnumAll(bool withFields, Session session)
        {
            StoreData data = session.Store();
            return data.Templates.Select(t => Complete(t, data)).ToList();
        }

        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session) =>
            PropResponse.For(session, d => d.Templates, "pset/", props);
    }

    public static class Field
    {
        /// <summary>9016 when the field does not exist.</summary>
        public static FieldInfo GetInfo(string name, Session session)
        {
            FieldInfo field = session.Store().Field(name);
            if (field == null)
                throw new ObnevioRepositoryException(9016);
            return field;
        }

        public static IEnumerable<IFieldInfo> EnumAll(Session session) => session.Store().Fields;

        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session) =>
            PropResponse.For(session, d => d.Fields, "prop/", props);
    }

    public static class Volume
    {
        /// <summary>9001 when the volume does not exist.</summary>
        public static VolumeInfo GetInfo(string name, Session session)
        {
            VolumeInfo volume = session.Store().Volumes.Find(v => StoreData.Same(v.Name, name));
            if (volume == null)
                throw new ObnevioRepositoryException(9001);
            return volume;
        }

        public static IEnumerable<VolumeInfo> EnumAll(VolumeReaderOptions options, Session session) => session.Store().Volumes;

        public static List<PropResponse> GetExtendedProperties(Session session) =>
            PropResponse.For(session, d => d.Volumes, "vol/", PropResponse.NameProperty);
    }

    public static class Tag
    {
        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session) =>
            PropResponse.For(session, d => d.Tags, "tag/", props);
    }

    /// <summary>Link types are stored with their id as the name.</summary>
    public static class EntryLinkType
    {
        public static List<PropResponse> GetExtendedProperties(Session session) =>
            PropResponse.For(session, d => d.LinkTypes, "linktype?id=", PropResponse.NameProperty);
    }
}
