/*
 * Builds the in-memory site the example runs against: a Calendar list with its event fields, a
 * calendar view, an all-items view and three seeded events, one of them recurring. Start fills the
 * Calendar and CalendarView properties that CalendarViewPage reads, and sets SPContext.Current, so
 * it has to run before any page is served. Fields are added before any item, because items set
 * values by internal name and an unknown name throws. Feature activation comes last, once the
 * list, view and context exist.
 */
using System;
using CysaRix.CalendarPro;
using Microsoft.SharePoint;

namespace CysaRix.CalendarPro.Example
{
    /// <summary>
    /// The host's part: makes the content SharePoint holds for a calendar list, in the stand-in,
    /// and activates the solution's features as SharePoint does.
    /// </summary>
    public static class ExampleSite
    {
        public const string CalendarPageUrl = "/Lists/Calendar/calendar.aspx";

        public static SPList Calendar { get; private set; }
        public static SPView CalendarView { get; private set; }

        public static void Start()
        {
            SPSite site = new SPSite();
            SPList list = site.RootWeb.Lists.Add("Calendar");
            AddField(list, Guid.NewGuid(), "Title", SPFieldType.Text).Required = true;
            AddField(list, Guid.NewGuid(), "EventDate", SPFieldType.DateTime);
            AddField(list, Guid.NewGuid(), "EndDate", SPFieldType.DateTime);
            AddField(list, Guid.NewGuid(), "fAllDayEvent", SPFieldType.AllDayEvent);
            AddField(list, Guid.NewGuid(), "fRecurrence", SPFieldType.Recurrence);
            // These four fields keep the same fixed ids on every run, while the five above get a
            // new id each time Start runs.
            AddField(list, new Guid("5d1d4e76-091a-4e03-ae83-6a59847731c0"), "EventType", SPFieldType.Integer);
            AddField(list, new Guid("9b2bed84-7769-40e3-9b1d-7954a4053834"), "MasterSeriesItemID", SPFieldType.Integer);
            AddField(list, new Guid("dfcc8fff-7c4c-45d6-94ed-14ce0719efef"), "RecurrenceID", SPFieldType.DateTime);
            AddField(list, new Guid("d12572d0-0a1e-4438-89b5-4d0430be7603"), "RecurrenceData", SPFieldType.Note);

            // The calendar view lives at CalendarPageUrl, and its ViewFields hold internal names
            // rather than field ids.
            SPView view = list.Views.Add("Calendar", "CALENDAR", CalendarPageUrl);
            foreach (string name in new[] { "EventDate", "EndDate", "fRecurrence", "EventType", "Title" })
                view.ViewFields.Add(name);
            view.ViewData = "<FieldRef Name=\"Title\" Type=\"CalendarMonthTitle\"/><FieldRef Name=\"Title\" Type=\"CalendarWeekTitle\"/>"
                + "<FieldRef Name=\"Location\" Type=\"CalendarWeekLocation\"/><FieldRef Name=\"Title\" Type=\"CalendarDayTitle\"/>";
            view.Query = "<Where><DateRangesOverlap><FieldRef Name=\"EventDate\"/><FieldRef Name=\"EndDate\"/>"
                + "<FieldRef Name=\"RecurrenceID\"/><Value Type=\"DateTime\"><Month/></Value></DateRangesOverlap></Where>";
            list.Views.Add("All Events", "HTML", "/Lists/Calendar/AllItems.aspx");

            DateTime today = DateTime.Today;
            AddEvent(list, "Team meeting", today.AddHours(10), today.AddHours(11), false);
            // All day from midnight to 23:59 of the same day, because AddDays(1).AddMinutes(-1)
            // stops one minute short of the next midnight.
            AddEvent(list, "Company holiday", today, today.AddDays(1).AddMinutes(-1), true);
            // The events get IDs 1, 2 and 3 in this order, each from its first Update, so review
            // is 3. Its Update below stores it again under 3 and needs EditListItems instead of
            // AddListItems.
            SPListItem review = AddEvent(list, "Weekly review", today.AddHours(14), today.AddHours(15), false);
            review["fRecurrence"] = true;
            review["EventType"] = 1;
            // With EventType 1 and RecurrenceID equal to EventDate, SPListItem.RecurrenceID gives
            // "3.0." followed by the start in UTC as yyyyMMddTHHmmssZ.
            review["RecurrenceID"] = review["EventDate"];
            review["RecurrenceData"] = "<recurrence><rule><firstDayOfWeek>su</firstDayOfWeek><repeat><weekly fr=\"TRUE\" weekFrequency=\"1\" /></repeat><repeatForever>FALSE</repeatForever></rule></recurrence>";
            review.Update();

            Calendar = list;
            CalendarView = view;
            SPContext.Current = new SPContext(site.RootWeb);

            FeatureReceiver receiver = new FeatureReceiver();
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = site.Features.Add(FeatureReceiver._guidCalendarProListFeatureId) });
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = site.Features[FeatureReceiver._guidCalendarProWebPartFeatureId] });
        }

        private static SPField AddField(SPList list, Guid id, string internalName, SPFieldType type)
        {
            SPField field = new SPField(id, internalName, type);
            list.Fields.Add(field);
            return field;
        }

        private static SPListItem AddEvent(SPList list, string title, DateTime start, DateTime end, bool allDay)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = title;
            item["EventDate"] = start;
            item["EndDate"] = end;
            item["fAllDayEvent"] = allDay;
            item.Update();
            return item;
        }
    }
}
