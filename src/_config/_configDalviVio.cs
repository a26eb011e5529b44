/*
 * Exposes the add-on's settings as a context object registered by the assembly attribute, and
 * checks the licence each time one is created. Settings are attributes under a two-level node path
 * in the platform's configuration tree, with names built from the shared prefix. The static
 * GetValue and SetValue work with any session; the instance properties call them with the
 * context's own session.
 */
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Tools;
using enova365.DalviVio.UI.Models.Tools;
using enova365.DalviVio.UI._licence;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Api;

[assembly: ContextServiceProcessor(typeof(enova365.DalviVio.UI._config._configDalviVio))]
namespace enova365.DalviVio.UI._config
{
    public class _configDalviVio : ContextBase
    {
        /// <summary>
        /// Every setting name is stored under this prefix, e.g. "DalviVio.LogiDirPath";
        /// EnovaConfig reads with the same prefix.
        /// </summary>
        public static string prefix = "DalviVio.";

        /// <summary>
        /// LicenceChecker.Check throws when the licence check fails, so construction fails with it.
        /// </summary>
        public _configDalviVio(Context cx) : base(cx) // <- konstruktor jest wymagany
        {
            LicenceChecker.Check(cx);
        }

        /// <summary>
        /// Reads the product version of this assembly's file, shown as, for example, "v. 1.2.3".
        /// </summary>
        public string Version
        {
            get
            {
                var version = ToolsModel.GetDllVersion();

                return $"v. {version}";
            }
        }

        #region Setters & Getters

        public string LogiDirPath
        {
            get { return GetValue(prefix + "LogiDirPath", string.Empty); }
            set { SetValue(prefix + "LogiDirPath", value, AttributeType.String); }
        }

        public string ZewnetrzneDll
        {
            get { return GetValue(prefix + "ZewnetrzneDll", string.Empty); }
            set { SetValue(prefix + "ZewnetrzneDll", value, AttributeType.String); }
        }

        /// <summary>
        /// Instance helpers pass the context's Session to the static versions.
        /// </summary>
        private void SetValue<T>(string name, T value, AttributeType type)
        {
            SetValue(Session, name, value, type);
        }
        private T GetValue<T>(string name, T def)
        {
            return GetValue(Session, name, def);
        }

        /// <summary>
        /// Writes inside a transaction opened through session.Logout(true), and the change is
        /// committed only by CommitUI before the using block ends. Missing nodes are created along
        /// the way.
        /// </summary>
        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            using (ITransaction tr = session.Logout(true))
            {
                CfgManager cfgMan = new CfgManager(session);
                // The PRIDAREX and DalviVio nodes are created the first time a value is
                // written, so reads before that return the default.
                CfgNode cfgRoot = cfgMan.Root.FindSubNode("PRIDAREX", false) ?? cfgMan.Root.AddNode("PRIDAREX", CfgNodeType.Main);
                CfgNode cfgNode = cfgRoot.FindSubNode("DalviVio", false) ?? cfgRoot.AddNode("DalviVio", CfgNodeType.Sub);
                // The type argument matters only when the attribute is first added. An existing
                // attribute just gets its Value replaced.
                CfgAttribute CfgAttr = cfgNode.FindAttribute(name, false);

                if (CfgAttr == null)
                    cfgNode.AddAttribute(name, type, value);
                else
                    CfgAttr.Value = value;

                tr.CommitUI();
            }
        }
        /// <summary>
        /// Returns def when a node, the attribute or its value is missing. Otherwise it casts the
        /// stored value to T, which throws InvalidCastException if T differs from the stored type.
        /// </summary>
        public static T GetValue<T>(Session session, string name, T def)
        {
            CfgManager cfgMan = new CfgManager(session);
            CfgNode cfgRoot = cfgMan.Root.FindSubNode("PRIDAREX", false);

            if (cfgRoot == null)
                return def;

            CfgNode cfgNode = cfgRoot.FindSubNode("DalviVio", false);

            if (cfgNode == null)
                return def;

            CfgAttribute CfgAttr = cfgNode.FindAttribute(name, false);

            if (CfgAttr == null)
                return def;

            if (CfgAttr.Value == null)
                return def;


            return (T)CfgAttr.Value;
        }

        #endregion
    }
}
