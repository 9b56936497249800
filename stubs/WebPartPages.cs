// Stand-in for Microsoft.SharePoint.WebPartPages: the list view web part and the web part pages'
// manager, which keeps each page's web parts (type, ID, closed, personalizable values) in
// memory. Each manager hands out one instance of each; its WebParts follow its adds and
// deletes. See README.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum ViewType
    {
        Html,
        Recurrence
    }

    /// <summary>A list view; a Recurrence (calendar) view holds an SPCalendarView.</summary>
    public class ListViewWebPart : WebPart
    {
        public string ListName { get; set; }
        public string ViewGuid { get; set; }
        public ViewType ViewType { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Mono's Part hides Control.Controls behind a collection that is neither rendered nor found by callers
            if (ViewType == ViewType.Recurrence)
                ((Control)this).Controls.Add(new SPCalendarView());
        }
    }

    public class SPLimitedWebPartCollection : ReadOnlyCollection<WebPart>
    {
        internal SPLimitedWebPartCollection(IList<WebPart> parts) : base(parts)
        {
        }
    }

    public class SPLimitedWebPartManager
    {
        internal class Record
        {
            public Type Type;
            public string Id;
            public bool Closed;
            public Dictionary<PropertyInfo, object> Values = new Dictionary<PropertyInfo, object>();
        }

        // Mono's WebPart keeps IsClosed, which has no setter, in this field
        private static readonly FieldInfo closedField =
            typeof(WebPart).GetField("isClosed", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<Record> records;
        private readonly Dictionary<WebPart, Record> placed =
            new Dictionary<WebPart, Record>();
        private List<WebPart> parts;

        internal SPLimitedWebPartManager(List<Record> records)
        {
            this.records = records;
        }

        public SPLimitedWebPartCollection WebParts
        {
            get
            {
                if (parts != null)
                    return new SPLimitedWebPartCollection(parts);
                parts = new List<WebPart>();
                foreach (Record record in records)
                {
                    WebPart part = (WebPart)Activator.CreateInstance(record.Type);
                    part.ID = record.Id;
                    closedField.SetValue(part, record.Closed);
                    foreach (KeyValuePair<PropertyInfo, object> value in record.Values)
                        value.Key.SetValue(part, value.Value, null);
                    placed[part] = record;
                    parts.Add(part);
                }
                return new SPLimitedWebPartCollection(parts);
            }
        }

        /// <summary>
        /// zoneId and zoneIndex are ignored in this stub: a record keeps no zone or position, and
        /// the part goes to the end of the list. SharePoint places it in the given zone at the
        /// given index.
        /// </summary>
        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            Record record = new Record { Type = webPart.GetType(), Id = "g_" + Guid.NewGuid().ToString("N") };
            webPart.ID = record.Id;
            records.Add(record);
            placed[webPart] = record;
            parts?.Add(webPart);
            SaveChanges(webPart);
        }

        public void SaveChanges(WebPart webPart)
        {
            Record record = placed[webPart];
            // Copies only writable Personalizable properties and the closed flag, and only into
            // memory; SharePoint saves the part to the page's stored data.
            record.Closed = webPart.IsClosed;
            record.Values = record.Type.GetProperties()
                .Where(p => p.CanWrite && p.IsDefined(typeof(PersonalizableAttribute), true))
                .ToDictionary(p => p, p => p.GetValue(webPart, null));
        }

        public void DeleteWebPart(WebPart webPart)
        {
            records.Remove(placed[webPart]);
            parts?.Remove(webPart);
        }

        public void OpenWebPart(WebPart webPart)
        {
            SetClosed(webPart, false);
        }

        public void CloseWebPart(WebPart webPart)
        {
            SetClosed(webPart, true);
        }

        private void SetClosed(WebPart webPart, bool closed)
        {
            closedField.SetValue(webPart, closed);
            placed[webPart].Closed = closed;
        }
    }
}
