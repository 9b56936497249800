using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.CalendarPro.Example
{
    /// <summary>
    /// The calendar view page as the host builds it: the list view web part of the calendar, then
    /// the web parts kept for the page's URL; edit mode through ?DisplayMode=Design.
    /// </summary>
    public class CalendarViewPage : Page
    {
        private static readonly MethodInfo renderContents =
            typeof(WebControl).GetMethod("RenderContents", BindingFlags.NonPublic | BindingFlags.Instance);

        protected WebPartManager Manager;
        protected ListViewWebPart CalendarWebPart;
        protected PlaceHolder CalendarZone;
        protected PlaceHolder Main;

        protected string ListId
        {
            get { return ExampleSite.Calendar.ID.ToString("B"); }
        }

        protected string CalendarDate
        {
            get { return Request.QueryString["CalendarDate"] ?? DateTime.Today.ToString("MM/dd/yyyy"); }
        }

        protected override void OnInit(EventArgs e)
        {
            CalendarWebPart.ListName = ListId;
            CalendarWebPart.ViewGuid = ExampleSite.CalendarView.ID.ToString("B");
            if (Request.QueryString["DisplayMode"] == "Design")
                Manager.DisplayMode = WebPartManager.DesignDisplayMode;

            SPLimitedWebPartManager parts = SPContext.Current.Web.GetFile(Request.Path).GetLimitedWebPartManager(PersonalizationScope.Shared);
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in parts.WebParts)
            {
                if (!part.IsClosed)
                    Main.Controls.Add(part);
            }
            CalendarZone.SetRenderMethodDelegate(RenderWebParts);
            Main.SetRenderMethodDelegate(RenderWebParts);

            // SharePoint's pages always carry __doPostBack
            ClientScript.GetPostBackEventReference(this, string.Empty);
            base.OnInit(e);
        }

        /// <summary>
        /// Renders each web part of a zone in a frame of its own, as a zone's chrome does: Mono's
        /// WebPart cannot render its own (its Direction is not implemented).
        /// </summary>
        private static void RenderWebParts(HtmlTextWriter writer, Control zone)
        {
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in zone.Controls.OfType<System.Web.UI.WebControls.WebParts.WebPart>())
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, part.ClientID);
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                renderContents.Invoke(part, new object[] { writer });
                writer.RenderEndTag();
            }
        }
    }
}
