/*
 * Exercises the switch page, which puts the calendar web part on the calendar page or takes it
 * off, through SiteTests.Switch. Each test then checks the web parts kept for the page.
 */
using Xunit;

namespace CysaRix.CalendarPro.Tests
{
    public class SwitchPageTests : SiteTests
    {
        public SwitchPageTests(Site site) : base(site)
        {
        }

        [Fact]
        public void EnablePutsOneSetUpWebPartOnTheCalendarPageAndRedirectsBack()
        {
            // A request without the form digest must change nothing, so the page keeps no web
            // part.
            Switch("enable", false);
            Assert.Equal("", host.Run(Parts));

            Response response = Switch("enable");
            // A second enable must still leave exactly one web part.
            Switch("enable");

            Assert.Equal(302, response.Status);
            Assert.Equal("http://localhost/Lists/Calendar/calendar.aspx?CalendarPeriod=week", response.Location);
            Assert.Equal("CalendarProWebPart|False|True", host.Run(Parts));
            Assert.Contains("$create(CysaRix.CalendarPro.CalendarProWebPart", Get("").Body);
        }

        [Fact]
        public void EnableReopensAClosedCopyAndDeletesTheOthers()
        {
            // Stores one closed copy and two open ones; after enable, exactly one open, set-up
            // part must remain.
            host.Run(() =>
            {
                Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager manager = Manager();
                CalendarProWebPart closed = new CalendarProWebPart();
                manager.AddWebPart(closed, "Main", 0);
                manager.CloseWebPart(closed);
                manager.AddWebPart(new CalendarProWebPart(), "Main", 1);
                manager.AddWebPart(new CalendarProWebPart(), "Main", 2);
                return 0;
            });

            Switch("enable");

            Assert.Equal("CalendarProWebPart|False|True", host.Run(Parts));
        }

        [Fact]
        public void DisableDeletesTheWebPartAndRedirectsBack()
        {
            Switch("enable");
            // An extra copy added after enabling checks that disable deletes every copy, not just
            // the first.
            host.Run(() => { Manager().AddWebPart(new CalendarProWebPart(), "Main", 1); return 0; });
            Response response = Switch("disable");

            Assert.Equal(302, response.Status);
            Assert.Equal("", host.Run(Parts));
            Assert.DoesNotContain("$create(", Get("").Body);
        }
    }
}
