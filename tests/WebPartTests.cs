/*
 * Drives the calendar web part on the example calendar page. Each test first enables the part
 * through the switch page. It then either reads the rendered page for the client start-up data or
 * posts commands as __doPostBack would, and compares the calendar items afterwards. Commands are
 * comma-separated, action first, with any title last, so commas inside a title survive. The base
 * constructor resets the site's content before every test, so items 1 to 3 always exist and the
 * next new item gets ID 4.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using CysaRix.CalendarPro.Common;
using CysaRix.CalendarPro.Example;
using Microsoft.SharePoint;
using Xunit;

namespace CysaRix.CalendarPro.Tests
{
    public class WebPartTests : SiteTests
    {
        private const string c_sWeek = "CalendarPeriod=week";

        public WebPartTests(Site site) : base(site)
        {
            Switch("enable");
        }

        private string Occurrence()
        {
            // Takes the first link whose ID starts with 3.0., an occurrence of recurring item 3 as
            // the grid writes its RecurrenceID. Find gives an empty string if this week shows
            // none.
            return Find(Get(c_sWeek).Body, "DispForm.aspx\\?ID=(3\\.0\\.[0-9TZ]+)");
        }

        [Fact]
        public void CalendarPageRegistersTheScriptsAndStartsTheClientWithTheVisibleItems()
        {
            string page = Get("CalendarPeriod=month").Body;
            DateTime first = new DateTime(Today.Year, Today.Month, 1);
            // Steps back to the Sunday on or before the 1st. For example, a 1st on a Wednesday
            // (DayOfWeek 3) moves back 3 days. firstDate is then this moment in milliseconds since
            // 1970 UTC.
            first = first.AddDays(-(int)first.DayOfWeek);
            long ms = (long)(first.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // The query strings are HTML-decoded first because the src attribute escapes their
            // ampersands.
            string scripts = string.Concat(Regex.Matches(page, "src=\"/ScriptResource.axd\\?([^\"]+)\"").Cast<Match>()
                .Select(m => host.Send("/ScriptResource.axd", HttpUtility.HtmlDecode(m.Groups[1].Value), null, null).Body));

            Assert.Contains("jQuery JavaScript Library", scripts);
            Assert.Contains("var ABMoveMgr", scripts);
            Assert.Contains("registerClass('CysaRix.CalendarPro.CalendarProWebPart', Sys.UI.Control)", scripts);
            Assert.Contains(".calendarResizeBorder", page);
            Assert.Contains("\"allowAddItem\":true,\"allowDeleteItem\":true,\"allowDragItem\":true,\"allowEditItemTitle\":true,\"allowResizeItem\":true,"
                + "\"firstDate\":\"\\/Date(" + ms + ")\\/\",\"items\":{\"1\":{\"Title\":\"Team meeting\"},\"2\":{\"Title\":\"Company holiday\"},"
                + "\"3\":{\"Title\":\"Weekly review\"}},", page);
            Assert.Contains("\"viewType\":\"month\"", page);
        }

        [Fact]
        public void CssIsWrittenAsItIs()
        {
            // Needs no site host: the CSS registered on a bare Page is read back from the page's
            // first child control.
            Page page = new Page();
            new WebResourceManager(page).RegisterCssString(page, "td > a { font-family: \"Segoe UI\"; }");
            StringWriter css = new StringWriter();
            page.Controls[0].RenderControl(new HtmlTextWriter(css));

            Assert.Contains("td > a { font-family: \"Segoe UI\"; }", css.ToString());
        }

        [Fact]
        public void AddCreatesATimedOrAllDayEventWithTheWholeTitle()
        {
            // Date writes year, month and day as three fields. Hour, minute, an all-day flag and
            // the title follow. The timed event gets half an hour, 09:30 to 10:00, and the all-day
            // one runs 00:00 to 23:59.
            PostBack(c_sWeek, "add," + Date(1) + ",9,30,0,Lunch, with the team");
            PostBack(c_sWeek, "add," + Date(2) + ",0,0,1,Off");

            Assert.Contains("4|Lunch, with the team|" + Day(1, "09:30") + "|" + Day(1, "10:00") + "|False||", host.Run(Items));
            Assert.Contains("5|Off|" + Day(2, "00:00") + "|" + Day(2, "23:59") + "|True||", host.Run(Items));
        }

        [Fact]
        public void DragMovesAnEventToTheSlotKeepingItsLength()
        {
            // Item 1 keeps its one-hour length, so a 15:30 drop gives 15:30 to 16:30 on the next
            // day.
            PostBack(c_sWeek, "drag,1," + Date(1) + ",15,30,2,0,0");

            Assert.Contains("1|Team meeting|" + Day(1, "15:30") + "|" + Day(1, "16:30") + "|False||", host.Run(Items));
        }

        [Fact]
        public void DragBetweenAllDayAndTimedFollowsTheDropTarget()
        {
            // Afterwards item 2 starts and ends at 09:00 on day 3: the month-view drag moves only
            // its day and keeps the time set by the first drag.
            PostBack(c_sWeek, "drag,2," + Date(0) + ",9,0,2,0,0");
            // With the next-to-last field set, item 1 is flagged all day yet keeps its 10:00 to
            // 11:00 times on the new day.
            PostBack(c_sWeek, "drag,1," + Date(1) + ",0,0,2,1,0");
            PostBack("CalendarPeriod=month", "drag,2," + Date(3) + ",0,0,2,0,1");

            string items = host.Run(Items);
            Assert.Contains("2|Company holiday|" + Day(3, "09:00") + "|" + Day(3, "09:00") + "|False||", items);
            Assert.Contains("1|Team meeting|" + Day(1, "10:00") + "|" + Day(1, "11:00") + "|True||", items);
        }

        [Fact]
        public void ResizeMovesTheEndToTheSlotsEnd()
        {
            // The bottom edge goes to the end of the 12:00 slot, so 10:00 to 11:00 becomes 10:00
            // to 12:30.
            PostBack(c_sWeek, "resize,1,bottom,12,0,2");

            Assert.Contains("1|Team meeting|" + Day(0, "10:00") + "|" + Day(0, "12:30") + "|False||", host.Run(Items));
        }

        [Fact]
        public void ResizePastTheOtherEndKeepsOneSlot()
        {
            // The top dragged past the 11:00 end stops one half-hour slot before it, at 10:30. A
            // bottom dragged to 08:00, before that start, also leaves 10:30 to 11:00.
            PostBack(c_sWeek, "resize,1,top,12,0,2");
            Assert.Contains("1|Team meeting|" + Day(0, "10:30") + "|" + Day(0, "11:00") + "|False||", host.Run(Items));

            PostBack(c_sWeek, "resize,1,bottom,8,0,2");
            Assert.Contains("1|Team meeting|" + Day(0, "10:30") + "|" + Day(0, "11:00") + "|False||", host.Run(Items));
        }

        [Fact]
        public void EditSetsTheWholeTitle()
        {
            PostBack(c_sWeek, "edit,1,Team meeting, moved");

            Assert.Contains("1|Team meeting, moved|", host.Run(Items));
        }

        [Fact]
        public void DeleteRecyclesTheEvent()
        {
            PostBack(c_sWeek, "delete,1");

            Assert.DoesNotContain("1|Team meeting", host.Run(Items));
        }

        [Fact]
        public void DeleteOfAnOccurrenceMakesADeletedException()
        {
            // Series item 3 stays, and a deleted exception with event type 3 and master 3 is
            // added. The grid hides that occurrence.
            PostBack(c_sWeek, "delete," + Occurrence());

            string items = host.Run(Items);
            Assert.Contains("3|Weekly review|" + Day(0, "14:00") + "|" + Day(0, "15:00") + "|False|1|", items);
            Assert.Contains("4|Deleted: Weekly review|" + Day(0, "14:00") + "|" + Day(0, "15:00") + "|False|3|3", items);
            Assert.DoesNotContain("Weekly review<", Get(c_sWeek).Body);
        }

        [Fact]
        public void AnOccurrenceBecomesAnExceptionItemThatTheCommandChanges()
        {
            // The moved occurrence becomes item 4, with event type 4 and master 3. Its link then
            // uses its own ID.
            PostBack(c_sWeek, "drag," + Occurrence() + "," + Date(0) + ",16,0,2,0,0");

            string items = host.Run(Items);
            Assert.Contains("3|Weekly review|" + Day(0, "14:00") + "|" + Day(0, "15:00") + "|False|1|", items);
            Assert.Contains("4|Weekly review|" + Day(0, "16:00") + "|" + Day(0, "17:00") + "|False|4|3", items);
            Assert.Contains("DispForm.aspx?ID=4\">Weekly review<", Get(c_sWeek).Body);
            Assert.Equal("4", host.Run(() => ExampleSite.Calendar.GetItemById(4).RecurrenceID));
        }

        [Fact]
        public void DesignModeShowsTheExplanationAndDoesNotStartTheClient()
        {
            string page = Get("DisplayMode=Design").Body;

            Assert.Contains("This web part provides adding, resizing, dragging items functionality", page);
            Assert.DoesNotContain("$create(", page);
        }

        [Fact]
        public void SettingsTurnActionsOffOnTheClientAndTheServer()
        {
            host.Run(() =>
            {
                var manager = Manager();
                CalendarProWebPart part = (CalendarProWebPart)manager.WebParts[0];
                // All five settings are turned off and saved through the manager. Every command
                // below must then leave the items unchanged, and the client data must carry no
                // allow flag.
                part.AddItem = part.DragItem = part.ResizeItem = part.EditItemTitle = part.DeleteItem = false;
                manager.SaveChanges(part);
                return 0;
            });
            string before = host.Run(Items);

            PostBack(c_sWeek, "add," + Date(1) + ",9,0,0,New");
            PostBack(c_sWeek, "drag,1," + Date(1) + ",15,0,2,0,0");
            PostBack(c_sWeek, "resize,1,bottom,12,0,2");
            PostBack(c_sWeek, "edit,1,Renamed");
            PostBack(c_sWeek, "delete,1");

            Assert.Equal(before, host.Run(Items));
            Assert.DoesNotContain("\"allow", Get(c_sWeek).Body);
        }

        [Fact]
        public void RightsAndAnOptionalTitleReachTheClient()
        {
            host.Run(() =>
            {
                // Without the list's delete right, allowDeleteItem is left out and a delete post
                // keeps item 2. The edit right taken from item 1 shows as EditDisabled on that
                // item.
                ExampleSite.Calendar.EffectiveBasePermissions = SPBasePermissions.FullMask & ~SPBasePermissions.DeleteListItems;
                SPListItem item = ExampleSite.Calendar.GetItemById(1);
                item.EffectiveBasePermissions = SPBasePermissions.FullMask & ~SPBasePermissions.EditListItems;
                item.Update();
                ExampleSite.Calendar.Fields.GetFieldByInternalName("Title").Required = false;
                return 0;
            });

            string page = Get(c_sWeek).Body;
            Assert.Contains("\"_isTitleRequired\":false", page);
            Assert.Contains("\"allowAddItem\":true,\"allowDragItem\":true,\"allowEditItemTitle\":true,\"allowResizeItem\":true,", page);
            Assert.Contains("\"1\":{\"Title\":\"Team meeting\",\"EditDisabled\":\"true\"}", page);

            PostBack(c_sWeek, "delete,2");
            Assert.Contains("2|Company holiday", host.Run(Items));
        }
    }
}
