// Stand-in for Microsoft.SharePoint's lists: fields, views and items kept in memory. GetItems
// returns the list's items as they are: no CAML and no recurrence expansion. See README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPListCollection
    {
        private readonly SPWeb web;
        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[Guid id]
        {
            get
            {
                SPList list = lists.Find(l => l.ID == id);
                if (list == null)
                    throw new ArgumentException("There is no list " + id);
                return list;
            }
        }

        public SPList Add(string title)
        {
            SPList list = new SPList(web, title);
            lists.Add(list);
            return list;
        }
    }

    public class SPList
    {
        private readonly SortedDictionary<int, SPListItem> rows = new SortedDictionary<int, SPListItem>();
        private int lastId;

        internal SPList(SPWeb web, string title)
        {
            ParentWeb = web;
            Title = title;
            ID = Guid.NewGuid();
            Fields = new SPFieldCollection();
            Views = new SPViewCollection();
            // Permissions here are a settable mask, FullMask until set, rather than the current
            // user's rights as in SharePoint.
            EffectiveBasePermissions = SPBasePermissions.FullMask;
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPBasePermissions EffectiveBasePermissions { get; set; }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, rows.Values.Select(row => new SPListItem(row)).ToList()); }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return (EffectiveBasePermissions & permissions) == permissions;
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return Items;
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem row;
            if (!rows.TryGetValue(id, out row))
                throw new ArgumentException("Item does not exist");
            return new SPListItem(row);
        }

        internal void Store(SPListItem item)
        {
            if (item.ID == 0)
                item.ID = ++lastId;
            rows[item.ID] = new SPListItem(item);
        }

        internal void Remove(int id)
        {
            rows.Remove(id);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            this.list = list;
            this.items = items;
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        /// <summary>A new item, stored with a new ID by its Update.</summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>A copy of a stored item; Update stores it, Recycle removes it.</summary>
    public class SPListItem
    {
        private readonly Dictionary<Guid, object> values;
        private SPBasePermissions? permissions;

        internal SPListItem(SPList list)
        {
            ParentList = list;
            values = new Dictionary<Guid, object>();
        }

        internal SPListItem(SPListItem item)
        {
            ParentList = item.ParentList;
            ID = item.ID;
            values = new Dictionary<Guid, object>(item.values);
            permissions = item.permissions;
        }

        public int ID { get; internal set; }
        public SPList ParentList { get; private set; }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }

        public object this[Guid fieldId]
        {
            get
            {
                object value;
                // An id with no stored value gives null here, including an id that belongs to no
                // field at all; SharePoint's indexer throws ArgumentException for an id that is
                // not one of the list's fields.
                values.TryGetValue(fieldId, out value);
                return value;
            }
            set { values[fieldId] = value; }
        }

        public object this[string internalName]
        {
            // Only internal names resolve here, and an unknown one throws from
            // GetFieldByInternalName; SharePoint's string indexer also accepts a field's display
            // name.
            get { return this[Fields.GetFieldByInternalName(internalName).Id]; }
            set { this[Fields.GetFieldByInternalName(internalName).Id] = value; }
        }

        /// <summary>The item's own mask where one is set, else its list's.</summary>
        public SPBasePermissions EffectiveBasePermissions
        {
            get { return permissions ?? ParentList.EffectiveBasePermissions; }
            set { permissions = value; }
        }

        /// <summary>The instance id (ID.0.yyyyMMddTHHmmssZ) of a recurring event's occurrence, else the ID.</summary>
        public string RecurrenceID
        {
            get
            {
                object recurrence = Value("RecurrenceID");
                if (!Equals(Value("EventType"), 1) || recurrence == null)
                    return ID.ToString(CultureInfo.InvariantCulture);
                return ID + ".0." + ((DateTime)recurrence).ToUniversalTime().ToString(@"yyyyMMdd\THHmmss\Z", CultureInfo.InvariantCulture);
            }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return (EffectiveBasePermissions & permissions) == permissions;
        }

        public void Update()
        {
            Demand(ID == 0 ? SPBasePermissions.AddListItems : SPBasePermissions.EditListItems);
            ParentList.Store(this);
        }

        public void Recycle()
        {
            Demand(SPBasePermissions.DeleteListItems);
            // Recycle deletes the row outright here, whereas SharePoint moves the item to the
            // recycle bin, from which it can be restored.
            ParentList.Remove(ID);
        }

        internal object Value(string internalName)
        {
            return Fields.ContainsField(internalName) ? this[internalName] : null;
        }

        private void Demand(SPBasePermissions permission)
        {
            if (!ParentList.DoesUserHavePermissions(permission))
                throw new UnauthorizedAccessException();
        }
    }

    public enum SPFieldType
    {
        Text,
        Note,
        Integer,
        DateTime,
        AllDayEvent,
        Recurrence,
        Attachments
    }

    public class SPField
    {
        public SPField(Guid id, string internalName, SPFieldType type)
        {
            Id = id;
            InternalName = internalName;
            Type = type;
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public SPFieldType Type { get; private set; }
        public bool Required { get; set; }
        public bool ReadOnlyField { get; set; }

        public string GetFieldValueAsText(object value)
        {
            // Only converts the value with the current culture; SharePoint formats by the field's
            // type, for instance a Boolean as Yes or No.
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class SPFieldCollection
    {
        private readonly List<SPField> fields = new List<SPField>();

        public int Count { get { return fields.Count; } }
        public SPField this[int index] { get { return fields[index]; } }

        public void Add(SPField field)
        {
            // Duplicates are kept here, and GetFieldByInternalName then finds the first;
            // SharePoint throws on a duplicate field name.
            fields.Add(field);
        }

        public bool ContainsField(string internalName)
        {
            return fields.Exists(f => f.InternalName == internalName);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            SPField field = fields.Find(f => f.InternalName == internalName);
            if (field == null)
                throw new ArgumentException("There is no field " + internalName);
            return field;
        }
    }

    public class SPView
    {
        internal SPView(string title, string type, string serverRelativeUrl)
        {
            ID = Guid.NewGuid();
            Title = title;
            Type = type;
            ServerRelativeUrl = serverRelativeUrl;
            ViewFields = new SPViewFieldCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public string Type { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public SPViewFieldCollection ViewFields { get; private set; }
        public string ViewData { get; set; }
        public string Query { get; set; }
    }

    public class SPViewCollection : IEnumerable
    {
        private readonly List<SPView> views = new List<SPView>();

        public SPView this[Guid id]
        {
            get
            {
                SPView view = views.Find(v => v.ID == id);
                if (view == null)
                    throw new ArgumentException("There is no view " + id);
                return view;
            }
        }

        public SPView Add(string title, string type, string serverRelativeUrl)
        {
            SPView view = new SPView(title, type, serverRelativeUrl);
            views.Add(view);
            return view;
        }

        public IEnumerator GetEnumerator()
        {
            return views.GetEnumerator();
        }
    }

    public class SPViewFieldCollection
    {
        private readonly List<string> names = new List<string>();

        public int Count { get { return names.Count; } }
        public string this[int index] { get { return names[index]; } }

        public void Add(string internalName)
        {
            names.Add(internalName);
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public bool ExpandRecurrence { get; set; }
        public DateTime CalendarDate { get; set; }
    }
}
