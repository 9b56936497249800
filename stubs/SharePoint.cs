// Stand-in for Microsoft.SharePoint (SharePoint 2007): site, web, context, features and
// permissions, kept in memory. Only the members that CalendarPro, its example site and its
// tests call; see README.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public class SPSite
    {
        public SPSite()
        {
            Features = new SPFeatureCollection(this);
            WebApplication = new SPWebApplication();
            SPFarm.Local.Services.GetValue<SPWebService>().WebApplications.Add(WebApplication);
            RootWeb = new SPWeb(this);
        }

        public SPFeatureCollection Features { get; private set; }
        public SPWebApplication WebApplication { get; private set; }
        public SPWeb RootWeb { get; private set; }

        public SPWeb OpenWeb(Guid id)
        {
            if (id != RootWeb.ID)
                throw new FileNotFoundException("There is no web " + id);
            return RootWeb;
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly Dictionary<string, List<SPLimitedWebPartManager.Record>> pages =
            new Dictionary<string, List<SPLimitedWebPartManager.Record>>(StringComparer.OrdinalIgnoreCase);

        internal SPWeb(SPSite site)
        {
            Site = site;
            ID = Guid.NewGuid();
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; private set; }
        public SPSite Site { get; private set; }
        public SPListCollection Lists { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>The web part page at a server relative URL, with the web parts kept for it.</summary>
        public SPFile GetFile(string url)
        {
            List<SPLimitedWebPartManager.Record> parts;
            if (!pages.TryGetValue(url, out parts))
                pages[url] = parts = new List<SPLimitedWebPartManager.Record>();
            return new SPFile(parts);
        }

        public void Dispose()
        {
        }
    }

    public class SPFile
    {
        private readonly List<SPLimitedWebPartManager.Record> parts;

        internal SPFile(List<SPLimitedWebPartManager.Record> parts)
        {
            this.parts = parts;
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            // The scope is ignored here, so shared and personal views use one list of web parts;
            // SharePoint keeps personal changes per user.
            return new SPLimitedWebPartManager(parts);
        }
    }

    public class SPContext
    {
        public SPContext(SPWeb web)
        {
            Web = web;
        }

        /// <summary>Set by the host (the example site, a test) for the requests it serves.</summary>
        public static SPContext Current { get; set; }

        public SPWeb Web { get; private set; }
        public SPSite Site { get { return Web.Site; } }
        public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(); } }
    }

    public class SPRegionalSettings
    {
        public SPTimeZone TimeZone { get { return new SPTimeZone(); } }
    }

    /// <summary>The web's time zone: the machine's own.</summary>
    public class SPTimeZone
    {
        public DateTime UTCToLocalTime(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), TimeZoneInfo.Local);
        }
    }

    public class SPFeature
    {
        internal SPFeature(Guid definitionId, object parent)
        {
            DefinitionId = definitionId;
            Parent = parent;
        }

        public Guid DefinitionId { get; private set; }
        public object Parent { get; private set; }
    }

    /// <summary>The features activated on a site; Add only records the activation.</summary>
    public class SPFeatureCollection
    {
        private readonly object parent;
        private readonly Dictionary<Guid, SPFeature> features = new Dictionary<Guid, SPFeature>();

        internal SPFeatureCollection(object parent)
        {
            this.parent = parent;
        }

        public SPFeature this[Guid featureId]
        {
            get
            {
                SPFeature feature;
                features.TryGetValue(featureId, out feature);
                return feature;
            }
        }

        public SPFeature Add(Guid featureId)
        {
            // Adding an id twice only replaces the record here; SharePoint throws when the feature
            // is already active.
            return features[featureId] = new SPFeature(featureId, parent);
        }
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        AddListItems = 2,
        EditListItems = 4,
        DeleteListItems = 8,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public enum SPCalendarViewType
    {
        Day,
        Week,
        Month,
        Timeline
    }

    public static class SPResource
    {
        public static string GetString(string name)
        {
            switch (name)
            {
                case "NoTitle": return "(no title)";
                case "TitlePrefixForDeletedException": return "Deleted: ";
                // Only these two names have text; any other name comes back as itself, where
                // SharePoint looks it up in its localized resources.
                default: return name;
            }
        }
    }
}
