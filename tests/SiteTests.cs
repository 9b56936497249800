using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls.WebParts;
using CysaRix.CalendarPro.Example;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace CysaRix.CalendarPro.Tests
{
    public class Site
    {
        public readonly SiteHost Host = SiteHost.Create();

        public Site()
        {
            // the first request runs the site's start-up, before any test makes its content anew
            Host.Send(ExampleSite.CalendarPageUrl, null, null, null);
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>Each test starts on the example site's content as it is made at start-up.</summary>
    [Collection("Site")]
    public abstract class SiteTests
    {
        protected const string c_sCalendarPage = ExampleSite.CalendarPageUrl;
        /// <summary>
        /// Taken once for all tests, so dates built from it agree within a run.
        /// </summary>
        protected static readonly DateTime Today = DateTime.Today;
        protected readonly SiteHost host;

        protected SiteTests(Site site)
        {
            host = site.Host;
            // xUnit builds a test object for each test, so each test starts on content made anew
            // in the site's domain.
            host.Run(() => { ExampleSite.Start(); return 0; });
        }

        protected Response Get(string query)
        {
            return host.Send(c_sCalendarPage, query, null, null);
        }

        /// <summary>Posts the action with the calendar page's form digest, or, unposted, requests it by a link.</summary>
        protected Response Switch(string action, bool post = true)
        {
            // The digest is scraped from a fresh GET of the calendar page. Unposted, no form is
            // sent, so the digest check fails and the page only redirects.
            string digest = post ? "__REQUESTDIGEST=" + Find(Get("").Body, "name=\"__REQUESTDIGEST\" value=\"([^\"]*)\"") : null;
            // The list id is read in the site's domain. The referer is the week view, which is
            // where the redirect must lead.
            return host.Send("/_layouts/CalendarPage.aspx", "action=" + action + "&ListId=" + host.Run(() => ExampleSite.Calendar.ID.ToString()),
                digest, "http://localhost" + c_sCalendarPage + "?CalendarPeriod=week");
        }

        /// <summary>Posts the argument to the web part from the page, as __doPostBack does.</summary>
        protected Response PostBack(string query, string argument)
        {
            string page = Get(query).Body;
            // The event target is the first "name":"…" value in the page.
            return host.Send(c_sCalendarPage, query, "__EVENTTARGET=" + Uri.EscapeDataString(Find(page, "\"name\":\"([^\"]+)\""))
                + "&__EVENTARGUMENT=" + Uri.EscapeDataString(argument)
                + "&__VIEWSTATE=" + Uri.EscapeDataString(Find(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"")), null);
        }

        protected static string Find(string text, string pattern)
        {
            // Gives an empty string, not null, when nothing matches.
            return Regex.Match(text, pattern).Groups[1].Value;
        }

        protected static string Day(int days, string time)
        {
            // The trailing space lets a time follow: Day(1, "09:00") gives tomorrow's date, a
            // space, then 09:00.
            return Today.AddDays(days).ToString("yyyy-MM-dd ", CultureInfo.InvariantCulture) + time;
        }

        protected static string Date(int days)
        {
            // Comma-separated with no zero padding, so the first of a month ends in ",1".
            return Today.AddDays(days).ToString("yyyy,M,d", CultureInfo.InvariantCulture);
        }

        /// <summary>ID|Title|start|end|all day|event type|master: a line an item.</summary>
        protected static string Items()
        {
            return string.Join("\n", ExampleSite.Calendar.Items.Cast<SPListItem>().Select(i => string.Join("|", i.ID, i["Title"],
                Format(i["EventDate"]), Format(i["EndDate"]), i["fAllDayEvent"], i["EventType"], i["MasterSeriesItemID"])));
        }

        /// <summary>type|closed|set up for the calendar view: a line a web part kept for the page.</summary>
        protected static string Parts()
        {
            // The third field is true only for a CalendarProWebPart whose list, view and web ids
            // all match the example's.
            return string.Join("\n", Manager().WebParts.Select(p => string.Join("|", p.GetType().Name, p.IsClosed,
                p is CalendarProWebPart && ((CalendarProWebPart)p).ListId == ExampleSite.Calendar.ID
                && ((CalendarProWebPart)p).ViewId == ExampleSite.CalendarView.ID && ((CalendarProWebPart)p).WebId == SPContext.Current.Web.ID)));
        }

        protected static SPLimitedWebPartManager Manager()
        {
            // Reads SPContext in the current domain, so callers must run it through host.Run.
            return SPContext.Current.Web.GetFile(c_sCalendarPage).GetLimitedWebPartManager(PersonalizationScope.Shared);
        }

        private static string Format(object date)
        {
            return ((DateTime)date).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
