// Stand-in for the host ERP's API (Soneta.Business.Db): the business module's tables (operators,
// tokens, features, dictionary, attachments, rights) and system information. Written from the
// add-on's callers; not the host's code.
using System.Collections.Generic;
using System.IO;
using Soneta.Business.App;

namespace Soneta.Business.Db
{
    public enum AppTokenType { Token, Refresh }

    public enum AttachmentType { External, Internal }

    public enum SysInfoIdentifier { DBVersion }

    public class BusinessModule
    {
        private BusinessModule(Session session)
        {
            Session = session;
            Operators = new OperatorTable(session);
            AppTokens = new AppTokenTable(session);
            FeatureDefs = new FeatureDefTable(session);
            Dictionary = new DictionaryTable(session);
            Attachments = new AttachmentTable(session);
            Entitles = new Table<Entitle>(session, "Entitles");
            Rights = new RightTable(session);
            SystemInfos = new SystemInfoTable(session);
        }

        public static BusinessModule GetInstance(Session session) => session.Module(() => new BusinessModule(session));

        public Session Session { get; }
        public OperatorTable Operators { get; }
        public AppTokenTable AppTokens { get; }
        public FeatureDefTable FeatureDefs { get; }
        public DictionaryTable Dictionary { get; }
        public AttachmentTable Attachments { get; }
        public Table<Entitle> Entitles { get; }
        public RightTable Rights { get; }
        public SystemInfoTable SystemInfos { get; }
    }

    public class OperatorTable : Table<Operator>
    {
        public OperatorTable(Session session) : base(session, "Operators") { }
        public Key<Operator> ByName => Key("Name");
    }

    public class AppTokenTable : Table<AppToken>
    {
        public AppTokenTable(Session session) : base(session, "AppTokens") { }
        public Key<AppToken> WgOperator => Key("Operator", "Type", "Name");
    }

    public class FeatureDefTable : Table<FeatureDefinition>
    {
        public FeatureDefTable(Session session) : base(session, "FeatureDefs") { }
        public Key<FeatureDefinition> ByName => Key("Name");
    }

    public class DictionaryItem : GuidedRow
    {
        public string Category { get; set; }
        public string Path { get; set; }
        public string Value { get; set; }
        public override string ToString() => Value;
    }

    public class DictionaryTable : Table<DictionaryItem>
    {
        public DictionaryTable(Session session) : base(session, "Dictionary") { }
        public Key<DictionaryItem> WgParent => Key("Category", "Path");
    }

    public class Attachment : GuidedRow
    {
        public Attachment(GuidedRow parent, AttachmentType type)
        {
            Parent = parent;
            Type = type;
        }

        public IGuidedRow Parent { get; }
        public AttachmentType Type { get; }
        public string Name { get; set; }
        public byte[] RawData { get; set; }

        public void LoadFromStream(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            RawData = ms.ToArray();
        }

        public override string ToString() => Name;
    }

    public class AttachmentTable : Table<Attachment>
    {
        public AttachmentTable(Session session) : base(session, "Attachments") { }
        public Key<Attachment> WgParent => Key("Parent", "Type", "Name");
    }

    /// <summary>An operator or group that rights are given to.</summary>
    public class Entitle : GuidedRow
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    /// <summary>The access an entitle has to a source row.</summary>
    public class Right : GuidedRow
    {
        public IRow Source { get; set; }
        public Entitle Entitle { get; set; }
        public RightValueType AccessRight { get; set; }
    }

    public class RightTable : Table<Right>
    {
        public RightTable(Session session) : base(session, "Rights") { }
        public Key<Right> WgSource => Key("Source", "Entitle");
    }

    public class SystemInfoTable
    {
        private readonly Session _session;
        internal SystemInfoTable(Session session) { _session = session; }

        public string this[SysInfoIdentifier id] => id == SysInfoIdentifier.DBVersion ? _session.Database.Version : null;
    }
}
