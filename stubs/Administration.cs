// Stand-in for Microsoft.SharePoint.Administration: the farm, its web service and the web
// applications' web.config modifications, kept in memory. See README.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();

        private SPFarm()
        {
            Services = new SPServiceCollection { new SPWebService() };
        }

        public static SPFarm Local { get { return local; } }
        public SPServiceCollection Services { get; private set; }
    }

    public class SPServiceCollection : List<object>
    {
        public T GetValue<T>()
        {
            return this.OfType<T>().First();
        }
    }

    public class SPWebService
    {
        public SPWebService()
        {
            WebApplications = new Collection<SPWebApplication>();
        }

        public Collection<SPWebApplication> WebApplications { get; private set; }

        /// <summary>Writes every web application's modifications, as its last Update kept them, into its web.config.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication app in WebApplications)
                app.ApplyWebConfigModifications();
        }
    }

    public class SPWebApplication
    {
        private const string c_sWebConfig = "<configuration><system.web><httpHandlers /></system.web></configuration>";

        public SPWebApplication()
        {
            WebConfigModifications = new Collection<SPWebConfigModification>();
            WebConfig = new XmlDocument();
            WebConfig.LoadXml(c_sWebConfig);
        }

        private List<SPWebConfigModification> persisted = new List<SPWebConfigModification>();

        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }

        /// <summary>The web.config as the last ApplyWebConfigModifications wrote it.</summary>
        public XmlDocument WebConfig { get; private set; }

        public void Update()
        {
            persisted = new List<SPWebConfigModification>(WebConfigModifications);
        }

        internal void ApplyWebConfigModifications()
        {
            // The stub rebuilds web.config from a fixed template on each apply and keeps it only
            // in memory; SharePoint instead writes the web.config files on disk.
            WebConfig.LoadXml(c_sWebConfig);
            foreach (SPWebConfigModification modification in persisted)
            {
                XmlNode parent = WebConfig.SelectSingleNode(modification.Path);
                if (parent.SelectSingleNode(modification.Name) == null)
                {
                    XmlDocumentFragment node = WebConfig.CreateDocumentFragment();
                    node.InnerXml = modification.Value;
                    parent.AppendChild(node);
                }
            }
        }
    }

    public class SPWebConfigModification
    {
        /// <summary>
        /// Only EnsureChildNode exists here, whereas SharePoint also has EnsureAttribute and
        /// EnsureSection. This stub's apply ignores Type, Owner and Sequence.
        /// </summary>
        public enum SPWebConfigModificationType
        {
            EnsureChildNode
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Value { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
    }
}
