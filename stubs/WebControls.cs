// Stand-in for Microsoft.SharePoint.WebControls: the layouts page base, the context web, the
// form digest and the calendar controls, which render the plain grid of the calendar view.
// See README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// This stub checks no rights. SharePoint's LayoutsPageBase checks the user's permissions
    /// before the page runs.
    /// </summary>
    public class LayoutsPageBase : Page
    {
    }

    /// <summary>Writes the form digest, one random value a process, for SPUtility.ValidateFormDigest.</summary>
    public class FormDigest : Control
    {
        internal const string FieldName = "__REQUESTDIGEST";
        /// <summary>
        /// There is one value for the whole process, and it never expires. SharePoint's digest is
        /// tied to the user and site and times out.
        /// </summary>
        internal static readonly string Digest = Guid.NewGuid().ToString("N");

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, FieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Digest);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public static class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }
    }

    /// <summary>The calendar of a ListViewWebPart; period and date come from CalendarPeriod and CalendarDate.</summary>
    public class SPCalendarView : Control
    {
        public SPCalendarView()
        {
            Controls.Add(new SPCalendarContainer());
        }

        public string ViewType
        {
            get { return (Context.Request.QueryString["CalendarPeriod"] ?? "month").ToLowerInvariant(); }
        }

        public string SelectedDate
        {
            get { return Context.Request.QueryString["CalendarDate"]; }
        }
    }

    public class SPCalendarContainer : Control
    {
        public SPCalendarContainer()
        {
            Controls.Add(new SPCalendarBase());
        }
    }

    /// <summary>
    /// Month: a row a week, 7 cells. Week and day: an all-day row, then a row a half hour, 7 or 1
    /// cells. An event is a link in the cell of its start; deleted occurrences, and occurrences
    /// that an exception item replaces, are not shown.
    /// </summary>
    public class SPCalendarBase : Control
    {
        public int FirstDayOfWeek { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            SPCalendarView view = (SPCalendarView)Parent.Parent;
            SPList list = SPContext.Current.Web.Lists[new Guid(((ListViewWebPart)view.Parent).ListName)];
            DateTime date = view.SelectedDate == null ? DateTime.Today
                : SPUtility.ParseDate(SPContext.Current.Web, view.SelectedDate, SPDateFormat.DateTime, false);
            bool month = view.ViewType == "month";
            int columns = view.ViewType == "day" ? 1 : 7;
            DateTime first = month ? new DateTime(date.Year, date.Month, 1) : date;
            while (columns == 7 && (int)first.DayOfWeek != FirstDayOfWeek)
                first = first.AddDays(-1);
            int rows = month ? ((new DateTime(date.Year, date.Month, 1).AddMonths(1) - first).Days + 6) / 7 : 49;

            StringBuilder[] cells = new StringBuilder[rows * columns];
            List<SPListItem> items = list.GetItems(new SPQuery()).Cast<SPListItem>().ToList();
            HashSet<object> replaced = new HashSet<object>(items.Select(i => i.Value("MasterSeriesItemID")));
            foreach (SPListItem item in items)
            {
                if (Equals(item.Value("EventType"), 3) || replaced.Contains(item.ID))
                    continue;
                DateTime start = (DateTime)item["EventDate"];
                int day = (start.Date - first).Days;
                int row = month ? day / 7 : Equals(item.Value("fAllDayEvent"), true) ? 0 : 1 + start.Hour * 2 + start.Minute / 30;
                if (day < 0 || day >= (month ? rows * 7 : columns))
                    continue;
                int cell = row * columns + (month ? day % 7 : day);
                (cells[cell] = cells[cell] ?? new StringBuilder()).AppendFormat("<a href=\"DispForm.aspx?ID={0}\">{1}</a>",
                    item.RecurrenceID, HttpUtility.HtmlEncode(Convert.ToString(item["Title"], CultureInfo.CurrentCulture)));
            }

            writer.Write("<table class=\"ms-cal-grid\">");
            for (int r = 0; r < rows; r++)
            {
                writer.Write("<tr>");
                for (int c = 0; c < columns; c++)
                {
                    DateTime cellDate = month ? first.AddDays(r * 7 + c) : first.AddDays(c).AddMinutes(r == 0 ? 0 : (r - 1) * 30);
                    writer.Write("<td class=\"ms-cal-gempty\" title=\"{0}\">{1}</td>",
                        cellDate.ToString(month || r == 0 ? "ddd d MMM" : "ddd d MMM HH:mm", CultureInfo.InvariantCulture),
                        cells[r * columns + c]);
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}
