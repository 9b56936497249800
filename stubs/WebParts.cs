// Stand-in for the ASP.NET web part manager types that Mono's System.Web lacks
// (WebPartManager, WebPartCollection, WebPartDisplayMode), in their own namespace. See README.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode();
        public static readonly WebPartDisplayMode DesignDisplayMode = new WebPartDisplayMode();
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode();

        public WebPartManager()
        {
            DisplayMode = BrowseDisplayMode;
        }

        /// <summary>
        /// Any mode is accepted here; ASP.NET's setter throws for a mode the page does not support
        /// or enable.
        /// </summary>
        public WebPartDisplayMode DisplayMode { get; set; }

        /// <summary>The web parts on the page.</summary>
        public WebPartCollection WebParts
        {
            get
            {
                List<WebPart> parts = new List<WebPart>();
                Collect(Page, parts);
                return new WebPartCollection(parts);
            }
        }

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        private static void Collect(Control control, List<WebPart> parts)
        {
            foreach (Control child in control.Controls)
            {
                if (child is WebPart)
                    parts.Add((WebPart)child);
                Collect(child, parts);
            }
        }
    }

    public class WebPartCollection : ReadOnlyCollection<WebPart>
    {
        public WebPartCollection(IList<WebPart> parts) : base(parts)
        {
        }
    }

    public class WebPartDisplayMode
    {
    }
}
