/*
 * Adds add, drag, resize, delete and title-edit behaviour to a calendar list view web part on the
 * same page, working on the list items that calendar shows. It finds that calendar by scanning the
 * page's web parts for a recurrence-type ListViewWebPart, then walks its child controls down to
 * the calendar view, container and base controls. OpenWebListView resolves the web, list and view,
 * keeps them in _list and _view only while a delegate runs, and then clears them, so List, View
 * and every Field* property work only inside such a delegate. OnLoad reads the view's field names
 * before postback events are raised. RaisePostBackEvent parses a comma-separated command from the
 * browser and updates SharePoint items. OnPreRender emits a client script descriptor with the view
 * type, first visible date, permission flags and data for the visible items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

using CysaRix.CalendarPro.Common;

namespace CysaRix.CalendarPro
{
    /// <summary>
    /// Implementing IPostBackEventHandler routes postbacks aimed at this control's UniqueID to
    /// RaisePostBackEvent, which is where client-side edits reach the server.
    /// </summary>
    [Guid("5711605F-32F7-4f2c-9854-B7A489EE342A")]
    public class CalendarProWebPart : System.Web.UI.WebControls.WebParts.WebPart, IPostBackEventHandler
    {
        // custom fields
        private static readonly Guid _guidField_EventType = new Guid("5d1d4e76-091a-4e03-ae83-6a59847731c0");
        /// <summary>
        /// These calendar fields are addressed by ID rather than through the view-derived lookups.
        /// RecurrenceID is read when matching an occurrence and written on a new exception item,
        /// MasterSeriesItemID and RecurrenceData are written only on that item, and EventType is
        /// written there and on deleted occurrences.
        /// </summary>
        private static readonly Guid _guidField_MasterSeriesItemID = new Guid("9b2bed84-7769-40e3-9b1d-7954a4053834");
        private static readonly Guid _guidField_RecurrenceID = new Guid("dfcc8fff-7c4c-45d6-94ed-14ce0719efef");
        private static readonly Guid _guidField_RecurrenceData = new Guid("d12572d0-0a1e-4438-89b5-4d0430be7603");

        // private members
        private SPList _list = null;
        /// <summary>
        /// _list and _view are non-null only while OpenWebListView runs its delegate; outside that
        /// window List and View return null, and the Field* properties that go through List.Fields
        /// would fail.
        /// </summary>
        private SPView _view = null;

        // view permanent fields...
        private string _startDateFieldName = "";
        /// <summary>
        /// Start and end date field names come from the first two view fields in
        /// InitializeFieldNames; when no field with the name is found, FieldStartDate and
        /// FieldEndDate fall back to EventDate and EndDate.
        /// </summary>
        private string _endDateFieldName = "";

        /// <summary>
        /// The title field names for each view type come from FieldRef elements in the view's
        /// ViewData, matched by their Type attribute.
        /// </summary>
        private string _titleMonthFieldName = "";
        private string _titleWeekFieldName = "";
        private string _titleDayFieldName = "";

        public CalendarProWebPart()
        {
        }

        #region Web Part properties
        /// <summary>
        /// WebId
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(false)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("The GUID of the web that is associated with the Enhanced Calendar web part.")]
        public Guid WebId
        {
            // Guid.Empty is the default, and OpenWebListView then uses the web of the current
            // SPContext.
            get { return GetViewStateValue<Guid>("CurrentWebId", Guid.Empty); }
            set { SetViewStateValue<Guid>("CurrentWebId", value, Guid.Empty); }
        }

        /// <summary>
        /// ListId
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(false)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("The GUID of the list that is associated with the Enhanced Calendar web part.")]
        public Guid ListId
        {
            // When this stays Guid.Empty, OpenWebListView tries to parse the list GUID from the
            // calendar web part's ListName.
            get { return GetViewStateValue<Guid>("CurrentListId", Guid.Empty); }
            set { SetViewStateValue<Guid>("CurrentListId", value, Guid.Empty); }
        }

        /// <summary>
        /// ViewId
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(false)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("The GUID of the list that is associated with the CalendarPro web part.")]
        public Guid ViewId
        {
            // When this stays Guid.Empty, OpenWebListView tries to parse the view GUID from the
            // calendar web part's ViewGuid.
            get { return GetViewStateValue<Guid>("CurrentViewId", Guid.Empty); }
            set { SetViewStateValue<Guid>("CurrentViewId", value, Guid.Empty); }
        }

        /// <summary>
        /// EditItemTitle
        /// If set to True, the user is able to show edit icon for editing of the item's title
        /// </summary>
        [DefaultValue(true)]
        [WebBrowsable(true)]
        [Category("Behavior")]
        [Personalizable(PersonalizationScope.Shared)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("Indicates whether to allow the user to show edit icon for editing of the item's title.")]
        public bool EditItemTitle
        {
            // Gates both the allowEditItemTitle client flag in OnPreRender and the "edit" command
            // in RaisePostBackEvent.
            get { return GetViewStateValue<bool>("EditItemTitle", true); }
            set { SetViewStateValue<bool>("EditItemTitle", value, true); }
        }
        /// <summary>
        /// AddItem
        /// If set to True, the user is able to add new items
        /// </summary>
        [DefaultValue(true)]
        [WebBrowsable(true)]
        [Category("Behavior")]
        [Personalizable(PersonalizationScope.Shared)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("Indicates whether to allow the user to add new items.")]
        public bool AddItem
        {
            // Gates both the allowAddItem client flag and the "add" postback command, which
            // returns before creating an item when this is false.
            get { return GetViewStateValue<bool>("AddItem", true); }
            set { SetViewStateValue<bool>("AddItem", value, true); }
        }

        /// <summary>
        /// DeleteItem
        /// If set to True, the user is able to delete items
        /// </summary>
        [DefaultValue(true)]
        [WebBrowsable(true)]
        [Category("Behavior")]
        [Personalizable(PersonalizationScope.Shared)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("Indicates whether to allow the user to delete the item.")]
        public bool DeleteItem
        {
            // Gates the allowDeleteItem client flag and the "delete" postback command.
            get { return GetViewStateValue<bool>("DeleteItem", true); }
            set { SetViewStateValue<bool>("DeleteItem", value, true); }
        }

        /// <summary>
        /// DragItem
        /// If set to True, the user is able to drag items
        /// </summary>
        [DefaultValue(true)]
        [WebBrowsable(true)]
        [Category("Behavior")]
        [Personalizable(PersonalizationScope.Shared)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("Indicates whether to allow the user to drag the item.")]
        public bool DragItem
        {
            // Gates the allowDragItem client flag and the "drag" postback command.
            get { return GetViewStateValue<bool>("DragItem", true); }
            set { SetViewStateValue<bool>("DragItem", value, true); }
        }

        /// <summary>
        /// ResizeItem
        /// If set to True, the user is able to resize items
        /// </summary>
        [DefaultValue(true)]
        [WebBrowsable(true)]
        [Category("Behavior")]
        [Personalizable(PersonalizationScope.Shared)]
        [Bindable(true)]
        [Browsable(true)]
        [Description("Indicates whether to allow the user to resize the item.")]
        public bool ResizeItem
        {
            // Gates the allowResizeItem client flag and the "resize" postback command.
            get { return GetViewStateValue<bool>("ResizeItem", true); }
            set { SetViewStateValue<bool>("ResizeItem", value, true); }
        }

        #endregion

        #region Events handling

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if ( ! DesignMode)
            {
                // Keeps the page scrolled to the same place after the postbacks that drag, resize,
                // add and edit actions cause; this is skipped in design mode.
                this.Page.MaintainScrollPositionOnPostBack = true;
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // initialize fields
            OpenWebListView(delegate()
            {
                // Field names are read here because postback events are raised after Load. If the
                // list or view cannot be resolved, the delegate does not run and the names keep
                // their empty initial values, so lookups fall back to Title, EventDate and
                // EndDate.
                InitializeFieldNames();
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            // After base processing, the ScriptManager property is read so that a ScriptManager is
            // on the page before any script registration; outside design mode that property adds
            // one when none is found.
            base.OnPreRender(e);

            // let's require javascripts
            ScriptManager scriptManager = ScriptManager;

            // rest of work
            OpenWebListView(delegate()
            {
                // require dependent scripts
                WebResourceManager resourceManager = new WebResourceManager(this);
                // The default common scripts and MoveManager are combined with a bitwise OR of
                // EResourceScript values and registered together with the part's own script
                // resource below.
                resourceManager.RegisterCommonScriptSet(resourceManager.DefaultScriptResources
                    | EResourceScript.MoveManager
                    );

                // register web part specific scripts
                resourceManager.RegisterScriptResource("CysaRix.CalendarPro.Scripts.abcalendarprowebpart.js", typeof(CalendarProWebPart));

                // kick Javascript
                // 1. control and indicate that we want to post back with parameters at the time we are ready
                SPCalendarView spcv = GetSPCalendarView();
                // Client behaviour is wired only when a calendar view control was found and the
                // page is not in design or edit display mode; otherwise no descriptor is emitted
                // and the part adds no behaviour.
                if (spcv != null && !IsInDesignView())
                {
                    // disabled in design mode!
                    CommonScriptControlDescriptor sd = new CommonScriptControlDescriptor("CysaRix.CalendarPro.CalendarProWebPart", this);

                    // viewType is passed as the raw string from the calendar view, for example
                    // "month", "week" or "day".
                    sd.AddProperty("viewType", spcv.ViewType);
                    // firstDate is the first cell of the grid. In month view, when the 1st falls
                    // on a Wednesday and FirstDayOfWeek is 0 (Sunday), GetFirstVisibleDate steps
                    // back three days.
                    DateTime firstDate = GetFirstVisibleDate();
                    sd.AddProperty("firstDate", firstDate);

                    // save permissions in JS
                    if (List.DoesUserHavePermissions(SPBasePermissions.EditListItems))
                    {
                        // Each allow flag is emitted only when the list-level permission and the
                        // matching property both hold; otherwise the property is not added to the
                        // descriptor at all.
                        if (EditItemTitle)
                            sd.AddProperty("allowEditItemTitle", true);

                        if (DragItem)
                            sd.AddProperty("allowDragItem", true);

                        if (ResizeItem)
                            sd.AddProperty("allowResizeItem", true);
                    }

                    // Delete permission is checked on the list separately from edit permission, so
                    // a user may be allowed to delete without being allowed to drag, resize or
                    // edit titles.
                    if (List.DoesUserHavePermissions(SPBasePermissions.DeleteListItems))
                    {
                        if (DeleteItem)
                            sd.AddProperty("allowDeleteItem", true);
                    }

                    // Add permission is checked against the list, and the AddItem property must
                    // also be true.
                    if (List.DoesUserHavePermissions(SPBasePermissions.AddListItems))
                    {
                        if (AddItem)
                            sd.AddProperty("allowAddItem", true);
                    }

                    // if title is not require pass it to JScript
                    if (FieldTitle.Required == false)
                    {
                        // _isTitleRequired is added only when the resolved title field is
                        // optional, so the flag appears in the descriptor only as false.
                        sd.AddProperty("_isTitleRequired", false);
                    }

                    // items is a dictionary keyed by item ID string, holding the title and any
                    // per-item disabled flags built by BuildItemData.
                    sd.AddProperty("items", GetItemsData());

                    // register script
                    string startupScript = sd.GetScript();
                    // The key UniqueID + "startup" lets several instances on one page register
                    // separate startup scripts; the final true wraps the script in script tags.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), UniqueID + "startup", startupScript, true);

                    // The CSS hides resize borders except inside empty calendar cells
                    // (.ms-cal-gempty) and hides images inside elements marked contEventEditing.
                    resourceManager.RegisterCssString(this,
                        "\r\n.calendarResizeBorder\r\n{\r\nvisibility: hidden;\r\n}\r\n.ms-cal-gempty .calendarResizeBorder\r\n{\r\nvisibility: visible;\r\n}\r\n.contEventEditing img\r\n{\r\n    display: none;\r\n}");
                }
            });
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            // Only in the browser design surface, web part edit or design mode, or the web part
            // preview page does the part write a placement hint; in normal display it renders
            // nothing beyond the base output.
            if (this.DesignMode || IsInDesignView() || IsInPreviewView())
            {
                string msg = "<p>This web part provides adding, resizing, dragging items functionality coding for an calendar web part.<br/>Please ensure it is placed below the calendar for correct operation</p>";

                writer.Write(msg);
            }
        }

        #endregion

        #region IPostBackEventHandler Members

        /// <summary>
        /// Command formats, comma-separated: "add,year,month,day,hour,minute,allDay,title",
        /// "drag,id,year,month,day,hour,minute,interval,newAllDay,useItemAllDay",
        /// "resize,id,edge,hour,minute,interval", "delete,id" and "edit,id,title". Everything runs
        /// inside OpenWebListView, so nothing happens when the list or view cannot be resolved.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            // handled by server
            OpenWebListView(delegate()
            {
                // The all-day field is looked up once here and is null when the list has no
                // fAllDayEvent field.
                SPField fieldAllDayEvent = FieldAllDayEvent;

                // 1. check the parameters, it format <command>,<id>,<start date>
                string[] args = eventArgument.Split(new char[] { ',' });
                // Titles may contain commas and would then spill into extra array elements, so the
                // add and edit commands cut the title from the raw argument by character offset
                // instead of taking it from args.
                string command = args[0];

                // handle add command
                if (command == "add")
                {
                    // The command returns before any item is created when AddItem is false.
                    if (!AddItem)
                        return;

                    // The new item exists only in memory until item.Update() at the end of this
                    // branch.
                    SPListItem item = List.Items.Add();

                    // date
                    int year = int.Parse(args[1]);
                    int month = int.Parse(args[2]);
                    int day = int.Parse(args[3]);
                    int hour = int.Parse(args[4]);
                    int minute = int.Parse(args[5]);

                    // int.Parse throws on a non-numeric part and this constructor throws on an
                    // impossible date or time; neither exception is caught here.
                    DateTime eventDate = new DateTime(year, month, day, hour, minute, 0);

                    // all day events issue
                    bool allDayEvent = int.Parse(args[6]) == 1;

                    // title
                    int offset = 0;
                    // The offset skips the first seven elements plus one comma after each. For
                    // element lengths 3, 4, 1, 1, 2, 2 and 1 it is 14 + 7 = 21, so the title,
                    // commas included, starts at character 21.
                    for (int i = 0; i < 7; i++)
                    {
                        offset += args[i].Length + 1; // 1 = len(","
                    }
                    string title = eventArgument.Substring(offset);

                    // All-day items span midnight to 23:59 of the chosen day. Timed items get a
                    // fixed 30-minute length, so a drop at 14:30 yields 14:30–15:00.
                    DateTime startDate = allDayEvent ? eventDate.Date : eventDate;
                    DateTime endDate = allDayEvent ? eventDate.Date.AddDays(1).AddMinutes(-1) : eventDate.AddMinutes(30);

                    item[FieldTitle.Id] = title;
                    // SetAllDayValue runs before the dates are set because it may put DateTime.Now
                    // into null EventDate and EndDate values; the two assignments below then
                    // supply the intended dates.
                    SetAllDayValue(item, allDayEvent);
                    item[FieldStartDate.Id] = startDate;
                    item[FieldEndDate.Id] = endDate;
                    item.Update();
                    return;
                }

                // first, try to find the item
                SPListItem itemCurrent = null;
                // The ID is either a plain integer item ID or an instance ID of three
                // dot-separated parts.
                string itemId = args[1];
                bool itemExceptionOccurence = false;

                // we need to try to find our item
                if (!string.IsNullOrEmpty(itemId))
                {
                    int intItemId = -1;

                    // 1. try to parse ID, it will fail for Instance ID
                    if (int.TryParse(itemId, out intItemId))
                    {
                        // found by Item Id value
                        itemCurrent = List.GetItemById(intItemId);
                    }
                    else
                    {
                        // try to parse InstanceId = ItemId.RecurrenceId".
                        string[] ids = itemId.Split(new char[] { '.' });

                        // Only instance IDs of exactly three parts are handled. The first part
                        // must be the integer item ID, the middle part is ignored, and the third
                        // part is either an integer or an ISO 8601 timestamp.
                        if (ids.Length == 3)
                        {
                            itemId = ids[0];

                            // first, check if itemId is still integer
                            if (int.TryParse(itemId, out intItemId))
                            {
                                string id2 = ids[2];
                                int intId2 = -1;

                                // second, check if it is integer, occurence
                                if (int.TryParse(id2, out intId2))
                                {
                                    // An integer third part treats the item as an existing
                                    // exception occurrence, and the flag makes "delete" mark it as
                                    // deleted instead of recycling it.
                                    itemCurrent = List.GetItemById(intItemId);
                                    itemExceptionOccurence = true;
                                }
                                else
                                {
                                    // third, assume it is exception occcurence, 
                                    //   need to convert repeat instance id, yyyymmddThhmmssZ, to an appropriate ISO format - YYYY-MM-DDThh:mm:ssZ

                                    DateTime dtRecurrence = SPUtility.CreateDateTimeFromISO8601DateTimeString(id2);

                                    // We want to be able to find any item with an overlap which is exactly start time of that given occurence day.
                                    //  To do that, we need to get items between item-start date and this occurence.
                                    SPQuery q = new SPQuery();
                                    // ExpandRecurrence with CalendarDate makes the query return
                                    // individual occurrences; the <Week/> value limits them to the
                                    // week around the occurrence date, and the Eq clause restricts
                                    // them to the given series ID.
                                    q.ExpandRecurrence = true;
                                    q.CalendarDate = dtRecurrence;
                                    q.Query =
string.Format(
"\r\n<Where>\r\n    <And>\r\n        <Eq>\r\n            <FieldRef Name='ID' />\r\n                <Value Type='Integer'>\r\n                    {0}\r\n                </Value>\r\n        </Eq>\r\n        <DateRangesOverlap>\r\n            <FieldRef Name='EventDate' />\r\n            <FieldRef Name='EndDate' />\r\n            <FieldRef Name='RecurrenceID' />\r\n                <Value Type='DateTime'>\r\n                    <Week/>\r\n                </Value>\r\n        </DateRangesOverlap>\r\n    </And>\r\n</Where>"
                                        , intItemId, SPUtility.CreateISO8601DateTimeFromSystemDateTime(dtRecurrence)
                                        );

                                    // Each expanded occurrence comes back as its own item. The
                                    // loop picks the first occurrence whose RecurrenceID falls on
                                    // the same calendar day as the requested one, comparing
                                    // Date.Ticks so the time of day is ignored.
                                    SPListItemCollection lic = List.GetItems(q);
                                    if (lic.Count > 0)
                                    {
                                        // loop and find the master occurence
                                        for (int i = 0; i < lic.Count; i++)
                                        {
                                            SPListItem candidate = lic[i];
                                            object vRecurrenceId = candidate[_guidField_RecurrenceID];
                                            if (vRecurrenceId != null && dtRecurrence.Date.Ticks == ((DateTime)vRecurrenceId).Date.Ticks)
                                            {
                                                itemCurrent = candidate;
                                                break;
                                            }
                                        }

                                        // The matched occurrence is copied into a new exception
                                        // item, and the command below changes that copy instead of
                                        // the series master.
                                        if (itemCurrent != null)
                                        {
                                            // make it an exception item to recurrence event
                                            itemCurrent = CreateExceptionToRecurrenceItem(itemCurrent);
                                            itemExceptionOccurence = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When no item could be resolved, the command is dropped without any change.
                if (itemCurrent != null)
                {
                    switch (command)
                    {
                        case "drag":
                            // move to the location
                            if (itemCurrent != null && DragItem)
                            {
                                // The drag arguments are the target year, month, day, hour and
                                // minute, the number of slots per hour, the new all-day flag, and
                                // whether to keep the item's own all-day flag.
                                int intYear = int.Parse(args[2]);
                                int intMonth = int.Parse(args[3]);
                                int intDay = int.Parse(args[4]);
                                int intHour = int.Parse(args[5]);
                                int intMinute = int.Parse(args[6]);
                                int intInterval = int.Parse(args[7]);
                                bool newAllDayValue = int.Parse(args[8]) == 1;
                                bool useItemAllDayValue = int.Parse(args[9]) == 1;

                                // old values
                                DateTime dtStart = (DateTime)itemCurrent[FieldStartDate.Id];
                                DateTime dtEnd = (DateTime)itemCurrent[FieldEndDate.Id];

                                // get all day attribute
                                bool itemAllDayValue = fieldAllDayEvent != null &&
                                    itemCurrent[fieldAllDayEvent.Id] != null ? (bool)itemCurrent[fieldAllDayEvent.Id] : false;

                                // we have to use item all day value
                                if (useItemAllDayValue)
                                {
                                    // Keeping the item's own flag also stops the time-of-day
                                    // change below, so only the date moves.
                                    newAllDayValue = itemAllDayValue;
                                }

                                // result date, extract time information
                                TimeSpan eventInterval = dtEnd - dtStart;

                                // change YY/MM/DD part
                                dtStart = dtStart.AddYears(intYear - dtStart.Year);
                                // Year, month and day are shifted by their differences so the time
                                // of day is kept. If AddMonths clamps day 31 to 30, the next
                                // AddDays works from the clamped day and still lands on intDay.
                                dtStart = dtStart.AddMonths(intMonth - dtStart.Month);
                                dtStart = dtStart.AddDays(intDay - dtStart.Day);

                                // Time changes only for a timed target. missAlign is the slot
                                // length in minutes and alignMinutes is the item's offset within
                                // its slot. With intInterval 2, missAlign is 30; a start minute of
                                // 40 gives an offset of 10, and a drop at minute 30 yields minute
                                // 40. intInterval 0 throws DivideByZeroException.
                                if (!newAllDayValue && !useItemAllDayValue)
                                {
                                    // change time part
                                    dtStart = dtStart.AddHours(intHour - dtStart.Hour);

                                    // remove minutes, so it fits into interval nicely
                                    int missAlign = (60 / intInterval);
                                    int alignMinutes = dtStart.Minute - (dtStart.Minute / missAlign) * missAlign;
                                    dtStart = dtStart.AddMinutes(intMinute - dtStart.Minute + alignMinutes);
                                }

                                // should we reset end date
                                if (itemAllDayValue && newAllDayValue == false && !useItemAllDayValue)
                                {
                                    dtEnd = dtStart;
                                }
                                else
                                {
                                    // scale interval
                                    dtEnd = dtStart + eventInterval;
                                }

                                // should we correal the time
                                if (itemAllDayValue && newAllDayValue == true)
                                {
                                    // When the item stays all-day, it is normalized to whole days,
                                    // from midnight of the start day to 23:59 of the end day.
                                    dtStart = dtStart.Date;
                                    dtEnd = dtEnd.Date.AddDays(1).AddMinutes(-1);
                                }

                                // update value and fire event
                                SetAllDayValue(itemCurrent, newAllDayValue);

                                // update dates
                                itemCurrent[FieldStartDate.Id] = dtStart;
                                itemCurrent[FieldEndDate.Id] = dtEnd;
                                // SetAllDayValue and both date assignments are persisted by this
                                // single Update.
                                itemCurrent.Update();
                            }
                            break;
                        case ("resize"):
                            if (!ResizeItem)
                                break;
                            // args[2] is "top" for the start edge; any other value resizes the end
                            // edge. iMissAlign is the slot length, so iMinInterval 2 gives 30
                            // minutes.
                            bool bTop = args[2] == "top";
                            int hh = int.Parse(args[3]);
                            int mm = int.Parse(args[4]);
                            int iMinInterval = int.Parse(args[5]);
                            int iMissAlign = (60 / iMinInterval);

                            DateTime dtStartEvent = (DateTime)itemCurrent[FieldStartDate.Id];
                            DateTime dtEndEvent = (DateTime)itemCurrent[FieldEndDate.Id];

                            if (bTop)
                            {
                                // resize start time
                                DateTime dtNewStartEvent = dtStartEvent.AddHours(hh - dtStartEvent.Hour).AddMinutes(mm - dtStartEvent.Minute);
                                if (dtNewStartEvent.Minute + dtNewStartEvent.Hour * 60 >= dtEndEvent.Minute + dtEndEvent.Hour * 60)
                                {
                                    int alignMinutes = dtEndEvent.Minute - (dtEndEvent.Minute / iMissAlign) * iMissAlign;
                                    if (alignMinutes == 0)
                                        alignMinutes = iMissAlign;
                                    dtNewStartEvent = dtEndEvent.AddMinutes(-alignMinutes);
                                }
                                itemCurrent[FieldStartDate.Id] = dtNewStartEvent;
                                itemCurrent[FieldEndDate.Id] = dtEndEvent;
                            }
                            else
                            {
                                // resize end time
                                DateTime dtNewEndEvent = dtEndEvent.AddHours(hh - dtEndEvent.Hour).AddMinutes(mm + iMissAlign - dtEndEvent.Minute);
                                if (dtNewEndEvent.Minute + dtNewEndEvent.Hour * 60 <= dtStartEvent.Minute + dtStartEvent.Hour * 60)
                                {
                                    int alignMinutes = (dtStartEvent.Minute - (dtStartEvent.Minute / iMissAlign) * iMissAlign);
                                    if (alignMinutes == 0)
                                        alignMinutes = iMissAlign;
                                    dtNewEndEvent = dtStartEvent.AddMinutes(alignMinutes);
                                }
                                itemCurrent[FieldEndDate.Id] = dtNewEndEvent;
                                itemCurrent[FieldStartDate.Id] = dtStartEvent;
                            }
                            itemCurrent.Update();
                            break;
                        case "delete":
                            if (!DeleteItem)
                                break;
                            // An exception occurrence is kept as an item: its title gets the
                            // localized deleted-exception prefix and its EventType is changed. Any
                            // other item is moved to the recycle bin.
                            if (itemExceptionOccurence)
                            {
                                itemCurrent[FieldTitle.Id] = SPResource.GetString("TitlePrefixForDeletedException") + (string)itemCurrent[FieldTitle.Id];
                                itemCurrent[_guidField_EventType] = 3;       // delete occurrence type
                                itemCurrent.Update();
                            }
                            else
                            {
                                itemCurrent.Recycle();
                            }
                            break;
                        case ("edit"):
                            if (!EditItemTitle)
                                break;
                            // The title starts after "edit" and its comma (5 characters), then the
                            // ID and its comma; for ID "12" that is 5 + 2 + 1 = 8.
                            string newTitle = eventArgument.Substring(5 + args[1].Length + 1);
                            itemCurrent[FieldTitle.Id] = newTitle;
                            itemCurrent.Update();
                            break;
                    }

                    // possibly update meeting workspace
                    if (command != "delete")
                    {
                        UpdateWorkspaceMeeting(itemCurrent);
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing when the list lacks fAllDayEvent. Otherwise it sets the flag and writes
        /// EventDate and EndDate back, using DateTime.Now in place of a null value, so both date
        /// fields are assigned whenever the flag is.
        /// </summary>
        private void SetAllDayValue(SPListItem item, bool val)
        {
            SPField fieldAllDayEvent = FieldAllDayEvent;
            if (fieldAllDayEvent != null)
            {
                item[fieldAllDayEvent.Id] = val;

                SPField fieldEventDate = GetFieldByInternalName("EventDate");
                if (fieldEventDate != null)
                {
                    object fieldEventDateVal = item[fieldEventDate.Id];
                    item[fieldEventDate.Id] = fieldEventDateVal == null ? DateTime.Now : fieldEventDateVal;
                }

                SPField fieldEndDate = GetFieldByInternalName("EndDate");
                if (fieldEndDate != null)
                {
                    object fieldEndDateVal = item[fieldEndDate.Id];
                    item[fieldEndDate.Id] = fieldEndDateVal == null ? DateTime.Now : fieldEndDateVal;
                }
            }
        }

        private void UpdateWorkspaceMeeting(SPListItem item)
        {
        }

        /// <summary>
        /// Adds a new item to the occurrence's parent list and copies every writable,
        /// non-attachment field. It then sets the exception markers and returns the item unsaved,
        /// so the caller's command-specific Update persists it.
        /// </summary>
        private SPListItem CreateExceptionToRecurrenceItem(SPListItem itemRecurrence)
        {
            SPListItem item = itemRecurrence.ParentList.Items.Add();

            // copy all content
            for (int i = 0; i < itemRecurrence.Fields.Count; i++)
            {
                SPField f = itemRecurrence.Fields[i];

                // skip readonly and attachments fields
                if (f != null &&
                    f.Type != SPFieldType.Attachments &&
                    f.ReadOnlyField == false)
                {
                    // Field values are copied by field ID from the expanded occurrence, so the
                    // copy starts with that occurrence's own dates.
                    item[f.Id] = itemRecurrence[f.Id];
                }
            }

            // update fields
            item[_guidField_RecurrenceData] = "Exception to Recurring Event";
            item[_guidField_MasterSeriesItemID] = itemRecurrence.ID;
            item[_guidField_EventType] = 4;        // exception type

            // The timestamp is the text after the last '.' of the occurrence's RecurrenceID, so
            // "a.b.c" yields "c". It is parsed as ISO 8601 and then converted from UTC to the
            // context web's regional time zone.
            string id2 = itemRecurrence.RecurrenceID.Substring(itemRecurrence.RecurrenceID.LastIndexOf('.') + 1);
            DateTime dtRecurrence = SPUtility.CreateDateTimeFromISO8601DateTimeString(id2);

            // localize
            item[_guidField_RecurrenceID] = SPContext.Current.RegionalSettings.TimeZone.UTCToLocalTime(dtRecurrence);

            return item;
        }

        /// <summary>
        /// Returns today unless the calendar view reports a selected date, which is parsed as a
        /// date-time using the current web's settings.
        /// </summary>
        private DateTime GetSelectedDate()
        {
            DateTime dt = DateTime.Today;

            SPCalendarView cv = GetSPCalendarView();

            if (cv != null && cv.SelectedDate != null)
            {
                dt = SPUtility.ParseDate(SPContext.Current.Web, cv.SelectedDate, SPDateFormat.DateTime, false);
            }
            return dt;
        }

        /// <summary>
        /// Week view steps back to the week's first day and month view steps back from the 1st of
        /// the month; each loop walks at most six days. Day and other view types return the
        /// selected date unchanged.
        /// </summary>
        private DateTime GetFirstVisibleDate()
        {
            DateTime dt = GetSelectedDate();
            SPCalendarViewType viewType = GetViewType();
            SPCalendarBase calendar = GetSPCalendarBase();
            if (calendar != null)
            {
                if (viewType == SPCalendarViewType.Week)
                {
                    // move back to the first week day
                    while (calendar.FirstDayOfWeek != (int)dt.DayOfWeek)
                        dt = dt.AddDays(-1);
                }
                else if (viewType == SPCalendarViewType.Month)
                {
                    dt = new DateTime(dt.Year, dt.Month, 1);
                    // move back to the first week day
                    while (calendar.FirstDayOfWeek != (int)dt.DayOfWeek)
                        dt = dt.AddDays(-1);
                }
            }
            return dt;
        }

        /// <summary>
        /// Maps the calendar view's type string to SPCalendarViewType. An unknown string, or a
        /// missing calendar view or base control, yields Timeline, which the callers treat like an
        /// unhandled type.
        /// </summary>
        private SPCalendarViewType GetViewType()
        {
            SPCalendarViewType viewType = SPCalendarViewType.Timeline;
            SPCalendarBase calendarBase = GetSPCalendarBase();
            SPCalendarView cv = GetSPCalendarView();
            if (calendarBase != null && cv != null)
            {
                switch (cv.ViewType)
                {
                    case "month":
                        viewType = SPCalendarViewType.Month;
                        break;
                    case "week":
                        viewType = SPCalendarViewType.Week;
                        break;
                    case "day":
                        viewType = SPCalendarViewType.Day;
                        break;
                    default:
                        // unknown! 
                        break;
                }
            }
            return viewType;
        }

        /// <summary>
        /// For month view, it starts from the 1st of the next month, moves forward to a week start
        /// and then steps back one day. If that 1st is a Wednesday and the week starts on Sunday,
        /// it moves forward four days and ends on the Saturday before.
        /// </summary>
        private DateTime GetLastVisibleDate()
        {
            DateTime dt = GetSelectedDate();
            SPCalendarBase calendar = GetSPCalendarBase();
            if (calendar != null)
            {
                DateTime first = GetFirstVisibleDate();
                SPCalendarViewType viewType = GetViewType();

                switch (viewType)
                {
                    case SPCalendarViewType.Day:
                        dt = first;
                        break;
                    case SPCalendarViewType.Week:
                        dt = first.AddDays(6);
                        break;
                    case SPCalendarViewType.Month:
                        dt = new DateTime(dt.Year, dt.Month, 1);
                        dt = dt.AddMonths(1);
                        // move back to the first week day
                        while (calendar.FirstDayOfWeek != (int)dt.DayOfWeek)
                            dt = dt.AddDays(1);
                        dt = dt.AddDays(-1);
                        break;
                    default:
                        break;
                }
            }
            return dt;
        }

        /// <summary>
        /// Get ListViewWebPart which contains this CalendrPro
        /// </summary>
        /// <returns></returns>
        private ListViewWebPart GetCalendarWebPart()
        {
            // Takes the first ListViewWebPart whose ViewType is Recurrence, using the
            // naming-container manager or else the page's current one; it returns null when there
            // is no manager or no such part.
            ListViewWebPart lvp = null;
            WebPartCollection parts = null;

            WebPartManager mgr = this.NamingContainer as WebPartManager;

            if (mgr == null)
                mgr = WebPartManager.GetCurrentWebPartManager(this.Page);

            if (mgr != null)
            {
                parts = mgr.WebParts;

                for (int i = 0; i < parts.Count; i++)
                {
                    ListViewWebPart listPart = parts[i] as ListViewWebPart;

                    if (listPart != null)
                    {
                        if (listPart.ViewType == ViewType.Recurrence)
                        {
                            // This is right ListViewWebPart, we are searching for
                            lvp = listPart;
                            break;
                        }
                    }
                }
            }

            return lvp;
        }

        /// <summary>
        /// GetSPCalendarView
        /// </summary>
        /// <returns></returns>
        private SPCalendarView GetSPCalendarView()
        {
            // Get calendar web part
            ListViewWebPart lvp = GetCalendarWebPart();

            // search for SPCalendarView inside of this web part
            return GetChildControlByType<SPCalendarView>(lvp);
        }

        /// <summary>
        /// GetSPCalendarContainer
        /// </summary>
        /// <returns></returns>
        private SPCalendarContainer GetSPCalendarContainer()
        {
            // Get calendar web part
            SPCalendarView calView = GetSPCalendarView();

            // search for SPCalendarContainer inside of this web part
            return GetChildControlByType<SPCalendarContainer>(calView);
        }

        /// <summary>
        /// GetSPCalendarBase
        /// </summary>
        /// <returns></returns>
        private SPCalendarBase GetSPCalendarBase()
        {
            // Get calendar web part
            SPCalendarContainer container = GetSPCalendarContainer();

            // search for SPCalendarView inside of this web part
            return GetChildControlByType<SPCalendarBase>(container);
        }

        /// <summary>
        /// Find control of specific tpye GetChildControlByType 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlPar"></param>
        /// <returns></returns>
        private T GetChildControlByType<T>(Control ctrlPar)
            where T : Control
        {
            // search for SPCalendarView inside of this web part
            T found = default(T);

            // Only immediate children are searched and the first match wins. A null parent returns
            // null, so the chain from calendar web part to SPCalendarView, SPCalendarContainer and
            // SPCalendarBase yields null as soon as one link is missing.
            if (ctrlPar != null)
            {
                // get control from
                ControlCollection wpctrls = ctrlPar.Controls;
                for (int i = 0; i < wpctrls.Count; i++)
                {
                    T tResult = wpctrls[i] as T;
                    if (tResult != null)
                    {
                        found = tResult;
                        break;
                    }
                }
            }
            return found;
        }

        private ScriptManager ScriptManager
        {
            get
            {
                ScriptManager sm = System.Web.UI.ScriptManager.GetCurrent(this.Page);
                // Outside design mode, when the page has no ScriptManager, one is created and
                // added to this part's own Controls.
                if (sm == null && DesignMode == false)
                {
                    sm = new ScriptManager();
                    this.Controls.Add(sm);
                }
                return sm;
            }
        }

        /// <summary>
        /// Queries with the view's own CAML, expands recurrences around the selected date, and asks
        /// only for ID, title, dates and PermMask.
        /// </summary>
        private object GetItemsData()
        {
            SPList list = List;
            SPView view = View;
            Dictionary<string, Dictionary<string, string>> itemsData = new Dictionary<string, Dictionary<string, string>>();

            if (FieldTitle != null && FieldStartDate != null && FieldEndDate != null)
            {
                SPQuery q = new SPQuery();
                q.Query = view.Query;
                q.ExpandRecurrence = true;

                q.CalendarDate = GetSelectedDate();

                q.ViewFields = "\r\n<FieldRef Name='ID'/>\r\n<FieldRef Name='" + FieldTitle.InternalName + "'/>\r\n<FieldRef Name='" + FieldStartDate.InternalName + "'/>\r\n<FieldRef Name='" + FieldEndDate.InternalName + "'/>\r\n<FieldRef Name='PermMask'/>";

                DateTime first = GetFirstVisibleDate();
                // last is moved one day forward so events later on the final visible day still
                // overlap the range.
                DateTime last = GetLastVisibleDate().AddDays(1);

                SPListItemCollection lic = list.GetItems(q);
                foreach (SPListItem item in lic)
                {
                    object oStartDate = item[FieldStartDate.Id];
                    DateTime dtStartDate = oStartDate != null ? (DateTime)oStartDate : DateTime.MaxValue;
                    object oEndDate = item[FieldEndDate.Id];
                    DateTime dtEndDate = oEndDate != null ? (DateTime)oEndDate : DateTime.MaxValue;

                    // An end earlier than the start collapses the event to the end date. A null
                    // start with a null end gives MaxValue for both, which is never counted as
                    // overlapping; a null end alone counts whenever the start is not after last.
                    if (dtEndDate < dtStartDate)
                        dtStartDate = dtEndDate;

                    // draw event only if date overlaps (formula take care on that internally)
                    if (Math.Max(first.Ticks, dtStartDate.Ticks) <= Math.Min(last.Ticks, dtEndDate.Ticks))
                    {
                        // Recurring occurrences of one series share an ID, so a later occurrence
                        // replaces an earlier entry under the same key.
                        itemsData[item.ID.ToString()] = BuildItemData(item);
                    }
                }
            }

            return itemsData;
        }

        private Dictionary<string, string> BuildItemData(SPListItem item)
        {
            Dictionary<string, string> itemData = new Dictionary<string, string>();
            object title = item[FieldTitle.Id];
            // The localized NoTitle placeholder is turned into an empty string, so the client sees
            // an empty title instead of placeholder text.
            string sTitle = title == null ? "" : FieldTitle.GetFieldValueAsText(title);
            // fix #36462, no title actually contains no title
            if (!string.IsNullOrEmpty(sTitle) &&
                sTitle.Equals(SPResource.GetString("NoTitle")))
                sTitle = "";

            itemData.Add("Title", sTitle);

            // provide addtional security
            SPList parentList = item.ParentList;
            // users has permissions and user can't edit
            if (parentList.DoesUserHavePermissions(SPBasePermissions.EditListItems) &&
                !item.DoesUserHavePermissions(SPBasePermissions.EditListItems))
                itemData.Add("EditDisabled", "true");

            // The Disabled flags are set only when the list grants the permission but the
            // item-level permissions deny it; when the list denies it, the matching allow flag is
            // already missing from the descriptor.
            if (parentList.DoesUserHavePermissions(SPBasePermissions.DeleteListItems) &&
                !item.DoesUserHavePermissions(SPBasePermissions.DeleteListItems))
                itemData.Add("DeleteDisabled", "true");

            return itemData;
        }

        /// <summary>
        /// GetViewStateValue
        /// </summary>
        /// <param name="key"></param>
        /// <param name="valueDefault"></param>
        /// <returns></returns>
        private T GetViewStateValue<T>(string key, T valueDefault)
        {
            // Each web part property reads and writes ViewState through these wrappers with its
            // own key and default.
            return Utilities.GetViewStateValue<T>(ViewState, key, valueDefault);
        }

        /// <summary>
        /// SetViewStateValue
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SetViewStateValue<T>(string key, T value, T valueDefault)
        {
            Utilities.SetViewStateValue<T>(ViewState, key, value, valueDefault);
        }

        /// <summary>
        /// A parameterless block that OpenWebListView runs while _list and _view are set.
        /// </summary>
        private delegate void RunCode();

        private SPList List
        {
            get
            {
                return _list;
            }
        }
        private SPView View
        {
            get
            {
                return _view;
            }
        }

        /// <summary>
        /// OpenWebListView
        /// </summary>
        /// <param name="code"></param>
        private void OpenWebListView(RunCode code)
        {
            // The web comes from WebId or else the context web, and the SPWeb is disposed on
            // leaving the using block. A missing list or view and unparsable GUIDs are swallowed,
            // and code runs only when both the list and the view resolve; _list and _view are
            // cleared after it returns.
            SPContext ctx = SPContext.Current;
            SPSite site = ctx.Site;
            Guid webId = Guid.Empty.Equals(WebId) ? ctx.Web.ID : WebId;

            // open web
            using (SPWeb web = site.OpenWeb(webId))
            {
                ListViewWebPart lvp = GetCalendarWebPart();

                SPList list = null;
                SPView view = null;

                // resulting GUIDs
                Guid listGuid = ListId;
                Guid viewGuid = ViewId;

                // check if this is not alive
                if (Guid.Empty.Equals(listGuid) && lvp != null &&
                    !string.IsNullOrEmpty(lvp.ListName))
                {
                    try
                    {
                        listGuid = new Guid(lvp.ListName);
                    }
                    catch { }
                }

                if (!Guid.Empty.Equals(listGuid))
                {
                    // get list
                    try
                    {
                        list = web.Lists[listGuid];
                    }
                    catch { }

                    if (list != null)
                    {
                        // try to paste View from list view
                        if (Guid.Empty.Equals(viewGuid) && lvp != null &&
                            !string.IsNullOrEmpty(lvp.ViewGuid))
                        {
                            try
                            {
                                viewGuid = new Guid(lvp.ViewGuid);
                            }
                            catch { }
                        }

                        if (!Guid.Empty.Equals(viewGuid))
                        {
                            try
                            {
                                view = list.Views[viewGuid];
                            }
                            catch { }
                        }

                        if (view != null)
                        {
                            _list = list;
                            _view = view;

                            code();

                            _view = null;
                            _list = null;
                        }
                    }
                }
            }
        }

        internal bool IsInPreviewView()
        {
            bool res = false;
            if (!DesignMode && !IsInDesignView())
            {
                String sRawUrl = Page.Request.Path;
                // Preview is detected by the request path containing _layouts/WPPrevw.aspx in any
                // letter case, and only when the page is not in design or edit mode.
                res = !string.IsNullOrEmpty(sRawUrl) && -1 != sRawUrl.IndexOf("_layouts/WPPrevw.aspx", StringComparison.InvariantCultureIgnoreCase);
            }
            return res;
        }

        internal bool IsInDesignView()
        {
            bool inDesignView = false;

            WebPartManager manager = NamingContainer as WebPartManager;
            if (null == manager)
            {
                manager = WebPartManager.GetCurrentWebPartManager(Page);
            }

            if (manager != null)
            {
                WebPartDisplayMode displayMode = manager.DisplayMode;
                // Both the design and edit display modes of the web part manager count as design
                // view here.
                inDesignView = displayMode == WebPartManager.DesignDisplayMode || displayMode == WebPartManager.EditDisplayMode;
            }
            return inDesignView;
        }

        /// <summary>
        /// FieldAllDayEvent
        /// </summary>
        private SPField FieldAllDayEvent
        {
            get
            {
                // Returns null when the list has no field with internal name fAllDayEvent.
                return GetFieldByInternalName("fAllDayEvent");
            }
        }

        /// <summary>
        /// FieldTitle
        /// </summary>
        private SPField FieldTitle
        {
            get
            {
                string strInternalName = "";

                SPCalendarViewType viewType = GetViewType();

                // Uses the title field recorded for the current view type; other view types match
                // none of these cases, so the Title fallback below decides.
                switch (viewType)
                {
                    case SPCalendarViewType.Month: strInternalName = _titleMonthFieldName; break;
                    case SPCalendarViewType.Week: strInternalName = _titleWeekFieldName; break;
                    case SPCalendarViewType.Day: strInternalName = _titleDayFieldName; break;
                }

                return GetFieldByInternalName(strInternalName, "Title");
            }
        }

        /// <summary>
        /// FieldStartDate
        /// </summary>
        private SPField FieldStartDate
        {
            get
            {
                // The view's first field wins when it names a list field; otherwise EventDate is
                // used.
                return GetFieldByInternalName(_startDateFieldName, "EventDate");
            }
        }

        /// <summary>
        /// FieldEndDate
        /// </summary>
        private SPField FieldEndDate
        {
            get
            {
                // The view's second field wins when it names a list field; otherwise EndDate is
                // used.
                return GetFieldByInternalName(_endDateFieldName, "EndDate");
            }
        }

        /// <summary>
        /// ResetFieldNames
        /// </summary>
        private void ResetFieldNames()
        {
            _startDateFieldName = "";
            _endDateFieldName = "";

            _titleMonthFieldName = "";
            _titleWeekFieldName = "";
            _titleDayFieldName = "";
        }

        /// <summary>
        /// Initialize filednames
        /// </summary>
        private void InitializeFieldNames()
        {
            // Names are reset first so values from an earlier run do not survive. With exactly two
            // view fields, Count > 1 sets the start name from fields[0], while Count > 2 fails and
            // the end name falls back to EndDate.
            ResetFieldNames();

            SPViewFieldCollection fields = View.ViewFields;
            _startDateFieldName = fields.Count > 1 ? fields[0] : "";
            _endDateFieldName = fields.Count > 2 ? fields[1] : "";

            // now view data
            XmlTextReader reader = new XmlTextReader(new StringReader("<ViewData>" + View.ViewData + "</ViewData>"));
            // ViewData is a run of sibling elements, so it is wrapped in one root element to parse
            // as a document; a null XmlResolver keeps the reader from fetching external resources.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                // Every FieldRef element with a Type attribute is checked case-insensitively, and
                // a later matching element overwrites an earlier name.
                if (String.Compare(reader.LocalName, "FieldRef", true, CultureInfo.InvariantCulture) == 0)
                {
                    string strType = reader.GetAttribute("Type");
                    if (strType != null && strType.Length > 0)
                    {
                        // extract parts
                        if (String.Compare(strType, "CalendarMonthTitle", true, CultureInfo.InvariantCulture) == 0)
                            _titleMonthFieldName = reader.GetAttribute("Name");

                        if (String.Compare(strType, "CalendarWeekTitle", true, CultureInfo.InvariantCulture) == 0)
                            _titleWeekFieldName = reader.GetAttribute("Name");

                        if (String.Compare(strType, "CalendarDayTitle", true, CultureInfo.InvariantCulture) == 0)
                            _titleDayFieldName = reader.GetAttribute("Name");
                    }
                }
            }
        }

        /// <summary>
        /// GetFieldByInternalName
        /// </summary>
        /// <param name="fieldInternalName"></param>
        /// <param name="defFieldInternalName"></param>
        /// <returns></returns>
        private SPField GetFieldByInternalName(string fieldInternalName, string defFieldInternalName)
        {
            // Tries the view-derived name first and then the default internal name; the result is
            // null only when neither exists in the list.
            SPField field = GetFieldByInternalName(fieldInternalName);
            if (null == field)
            {
                field = GetFieldByInternalName(defFieldInternalName);
            }
            return field;
        }

        /// <summary>
        /// GetFieldByInternalName
        /// </summary>
        /// <param name="fieldInternalName"></param>
        /// <returns></returns>
        private SPField GetFieldByInternalName(string fieldInternalName)
        {
            SPField field = null;
            SPFieldCollection fieldCollection = List.Fields;

            // ContainsField guards the lookup, so an absent internal name returns null to the
            // callers.
            if (fieldCollection.ContainsField(fieldInternalName))
            {
                field = fieldCollection.GetFieldByInternalName(fieldInternalName);
            }
            return field;
        }

        #endregion
    }
}
