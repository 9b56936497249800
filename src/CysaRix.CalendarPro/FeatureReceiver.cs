/*
 * Reacts to feature activation and deactivation by checking which feature fired. Activating the
 * web part feature adds a ScriptResource.axd HTTP handler entry to the web.config of the parent
 * site's web application, and deactivating it removes that entry. Activating the list feature also
 * activates the web part feature on the same site if it is not already active. Each step swallows
 * its own exceptions, and installing or uninstalling does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web.Handlers;

namespace CysaRix.CalendarPro
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>

    [CLSCompliant(false)]
    public sealed class FeatureReceiver : SPFeatureReceiver
    {
        #region Feature identifiers
        /// <summary>
        /// Both identifiers are compared against DefinitionId to decide which branch runs.
        /// </summary>
        public static readonly Guid _guidCalendarProWebPartFeatureId = new Guid("924e3de7-9748-4717-b29e-662be4bc9c55");
        public static readonly Guid _guidCalendarProListFeatureId = new Guid("3ea3e0de-91e0-4631-b603-90386951c81e");
        #endregion

        #region SPFeatureReceiver implementation

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The two blocks are guarded separately, so a failure in the web.config step does not
            // stop the list-feature step.
            try
            {
                Guid featureId = properties.Feature.DefinitionId;

                if (featureId.Equals(_guidCalendarProWebPartFeatureId))
                {
                    SPWebApplication app = GetCurrentWebApplication(properties);
                    AddAjaxScriptResourceHandlerToWebConfig(app, false);
                }
            }
            catch //Note: Just ignore any exception. 
            { }


            try
            {
                if (properties.Feature.DefinitionId.Equals(_guidCalendarProListFeatureId))
                {

                    // This assumes a site-scoped feature: for any other parent, the as cast gives
                    // null and the resulting exception is silently caught.
                    SPSite site = properties.Feature.Parent as SPSite;
                    SPFeatureCollection features = site.Features;
                    SPFeature webPartFeature = features[_guidCalendarProWebPartFeatureId];
                    // The indexer returns null when the feature is not active on the site, so Add
                    // runs only then and a repeated activation adds nothing.
                    if (webPartFeature == null)
                        features.Add(_guidCalendarProWebPartFeatureId);

                }
            }
            catch //Note: Just ignore any exception. 
            { }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                if (properties.Feature.DefinitionId.Equals(_guidCalendarProWebPartFeatureId))
                {
                    SPWebApplication app = GetCurrentWebApplication(properties);
                    // Passing true removes the handler entry that activation added.
                    AddAjaxScriptResourceHandlerToWebConfig(app, true);
                }
            }
            catch //Note: Just ignore any exception. 
            { }
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

         public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        #endregion

        private SPWebApplication GetCurrentWebApplication(SPFeatureReceiverProperties properties)
        {
             // This uses the same site-scope assumption as activation; a non-site parent makes
             // this throw inside the caller's try.
             SPSite site = properties.Feature.Parent as SPSite;
             return site.WebApplication;
        }

        private void AddAjaxScriptResourceHandlerToWebConfig(SPWebApplication app, bool removeMod)
        {
            SPWebConfigModification modification = new SPWebConfigModification();
            // The Name is an XPath selector for the node, and together with Path and Owner it
            // identifies an entry added earlier.
            modification.Name = "add[@path='ScriptResource.axd']";
            modification.Path = "configuration/system.web/httpHandlers";
            string assemblyQualifiedName = typeof(ScriptResourceHandler).AssemblyQualifiedName;

            modification.Value = string.Format("<add verb=\"GET,HEAD\" path=\"ScriptResource.axd\" type=\"{0}\" validate=\"false\"/>",
                 assemblyQualifiedName);
            // FullName includes the version, so an entry owned by a different build of this
            // assembly will not match.
            modification.Owner = Assembly.GetExecutingAssembly().FullName;
            modification.Sequence = 0;
            // EnsureChildNode inserts the Value node under Path only when it is missing.
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            bool modificationNeeded = false;
            SPWebConfigModification existing = null;
            // If several entries match, the last one found is kept.
            foreach (SPWebConfigModification mod in app.WebConfigModifications)
                if (mod.Name == modification.Name && mod.Path == modification.Path && mod.Owner == modification.Owner)
                    existing = mod;
            // A change is made only when the state differs, so activating twice or deactivating
            // without an entry changes nothing.
            if (removeMod)
            {
                if (existing != null)
                {
                    app.WebConfigModifications.Remove(existing);
                    modificationNeeded = true;
                }
            }
            else
            {
                if (existing == null)
                {
                    app.WebConfigModifications.Add(modification);
                    modificationNeeded = true;
                }
            }
            if (modificationNeeded)
            {
                // The collection must be saved before ApplyWebConfigModifications writes the
                // pending changes into the web.config files.
                app.Update();
                SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
            }
        }
    }
}
