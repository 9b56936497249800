/*
 * Checks the feature receiver against an in-memory site. Activating the web part feature twice
 * must leave one web.config modification and apply a ScriptResource.axd handler entry. Activating
 * the list feature must add the web part feature only when the site lacks it. Deactivation must
 * remove both the modification and the applied handler. Each test class instance builds its own
 * receiver and site, so nothing carries over between tests.
 */
using System.Xml;
using Microsoft.SharePoint;
using Xunit;

namespace CysaRix.CalendarPro.Tests
{
    public class FeatureReceiverTests
    {
        /// <summary>
        /// XPath into the applied web.config, not the list of modifications, so a match shows the
        /// receiver also applied what it added.
        /// </summary>
        private const string c_sHandler = "configuration/system.web/httpHandlers/add[@path='ScriptResource.axd']";

        private readonly FeatureReceiver receiver = new FeatureReceiver();
        private readonly SPSite site = new SPSite();

        private void Activate(SPFeature feature)
        {
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
        }

        [Fact]
        public void WebPartFeatureAddsTheScriptResourceHandlerOnceAndAppliesIt()
        {
            SPFeature feature = site.Features.Add(FeatureReceiver._guidCalendarProWebPartFeatureId);
            Activate(feature);
            // The second activation must not add a duplicate modification, which Assert.Single
            // checks.
            Activate(feature);

            Assert.Single(site.WebApplication.WebConfigModifications);
            XmlElement handler = (XmlElement)site.WebApplication.WebConfig.SelectSingleNode(c_sHandler);
            Assert.StartsWith("System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions", handler.GetAttribute("type"));
        }

        [Fact]
        public void ListFeatureActivatesTheWebPartFeatureOnlyWhereItIsMissing()
        {
            Activate(site.Features.Add(FeatureReceiver._guidCalendarProListFeatureId));
            SPFeature webPartFeature = site.Features[FeatureReceiver._guidCalendarProWebPartFeatureId];
            Assert.NotNull(webPartFeature);

            Activate(site.Features[FeatureReceiver._guidCalendarProListFeatureId]);
            // Getting the same instance back shows the second list activation left the existing
            // web part feature alone.
            Assert.Same(webPartFeature, site.Features[FeatureReceiver._guidCalendarProWebPartFeatureId]);
        }

        [Fact]
        public void WebPartFeatureDeactivationRemovesTheHandler()
        {
            SPFeature feature = site.Features.Add(FeatureReceiver._guidCalendarProWebPartFeatureId);
            Activate(feature);
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });

            Assert.Empty(site.WebApplication.WebConfigModifications);
            Assert.Null(site.WebApplication.WebConfig.SelectSingleNode(c_sHandler));
        }
    }
}
