// Stand-in for SharePoint, the host that loads this web part: SharePoint can't run here. Only the
// members that the project calls, in memory: list templates are read from list definitions
// (Schema.xml), Lists.Add makes a list with the template's fields and views, and GetItems
// evaluates the CAML query that a view holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current { get; internal set; }

        public SPWeb Web { get; internal set; }
    }

    public class SPWeb
    {
        /// <summary>
        /// A web whose list templates are read from the given list definitions (Schema.xml files).
        /// </summary>
        public SPWeb(params string[] listDefinitions)
        {
            ListTemplates = new SPListTemplateCollection(listDefinitions.Select(f => new SPListTemplate(XElement.Load(f))));
            Lists = new SPListCollection();
        }

        public SPListTemplateCollection ListTemplates { get; private set; }

        public SPListCollection Lists { get; private set; }
    }

    public class SPListTemplate
    {
        internal SPListTemplate(XElement schema)
        {
            // The definition's namespace is dropped, so queries and lookups use plain names.
            foreach (var element in schema.DescendantsAndSelf())
                element.Name = element.Name.LocalName;
            schema.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            Schema = schema;
        }

        internal XElement Schema { get; private set; }
    }

    public class SPListTemplateCollection
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(IEnumerable<SPListTemplate> templates)
        {
            this.templates = templates.ToList();
        }

        /// <summary>
        /// The template whose definition has this title; throws when there is none.
        /// </summary>
        public SPListTemplate this[string name]
        {
            get { return templates.Single(t => (string)t.Schema.Attribute("Title") == name); }
        }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly List<SPList> lists = new List<SPList>();

        /// <summary>
        /// Throws when no list has this title.
        /// </summary>
        public SPList this[string title]
        {
            get
            {
                var list = TryGetList(title);
                if (list == null)
                    throw new ArgumentException(string.Format("List '{0}' does not exist.", title));
                return list;
            }
        }

        public SPList this[Guid id]
        {
            get { return lists.Single(l => l.ID == id); }
        }

        public SPList TryGetList(string title)
        {
            return lists.FirstOrDefault(l => l.Title == title);
        }

        /// <summary>
        /// Throws when a list with this title exists already.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (TryGetList(title) != null)
                throw new ArgumentException(string.Format("A list named \"{0}\" already exists in this web.", title));
            var list = new SPList(title, template.Schema);
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator()
        {
            return lists.GetEnumerator();
        }
    }

    public class SPList
    {
        private readonly List<SPListItem> items = new List<SPListItem>();

        internal SPList(string title, XElement schema)
        {
            ID = Guid.NewGuid();
            Title = title;
            Fields = new SPFieldCollection(schema.Descendants("Field")
                .Select(f => (string)f.Attribute("Type") == "Choice" ? new SPFieldChoice(f) : new SPField(f)));
            Views = new SPViewCollection(schema.Descendants("View").Select(v => new SPView(v)));
        }

        public Guid ID { get; private set; }

        public string Title { get; private set; }

        public bool Hidden { get; private set; }

        public SPFieldCollection Fields { get; private set; }

        public SPViewCollection Views { get; private set; }

        public SPListItem AddItem()
        {
            return new SPListItem(this);
        }

        internal void Save(SPListItem item)
        {
            if (!items.Contains(item))
                items.Add(item);
        }

        /// <summary>
        /// The items that the query's Where keeps, in the order of its OrderBy (stable, so items
        /// that compare equal keep the order in which they were added).
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            var caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> result = items;
            foreach (var where in caml.Elements("Where"))
                result = result.Where(i => Matches(i, where.Elements().Single()));
            foreach (var order in caml.Elements("OrderBy").Elements("FieldRef").Reverse())
            {
                string name = (string)order.Attribute("Name");
                result = (string)order.Attribute("Ascending") == "FALSE"
                    ? result.OrderByDescending(i => i[name])
                    : result.OrderBy(i => i[name]);
            }
            return new SPListItemCollection(result.ToList());
        }

        private static bool Matches(SPListItem item, XElement comparison)
        {
            object value = item[(string)comparison.Element("FieldRef").Attribute("Name")];
            if (value == null)
                return false;
            var operand = comparison.Element("Value");
            object other = operand.Element("Today") != null
                ? DateTime.Today
                : Convert.ChangeType(operand.Value, value.GetType(), CultureInfo.InvariantCulture);
            int order = Comparer.Default.Compare(value, other);
            switch (comparison.Name.LocalName)
            {
                case "Eq": return order == 0;
                case "Neq": return order != 0;
                case "Lt": return order < 0;
                case "Leq": return order <= 0;
                case "Gt": return order > 0;
                case "Geq": return order >= 0;
                default: throw new NotSupportedException("CAML " + comparison.Name.LocalName);
            }
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        /// <summary>
        /// A field's value by internal name; a name that the list has no field for throws.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(list.Fields.GetFieldByInternalName(fieldName).InternalName, out value);
                return value;
            }
            set { values[list.Fields.GetFieldByInternalName(fieldName).InternalName] = value; }
        }

        public void Update()
        {
            list.Save(this);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }

    public class SPView
    {
        internal SPView(XElement definition)
        {
            Title = (string)definition.Attribute("DisplayName");
            Query = string.Concat(definition.Elements("Query").Nodes());
        }

        public string Title { get; private set; }

        /// <summary>
        /// The CAML inside the view's Query element.
        /// </summary>
        public string Query { get; private set; }
    }

    public class SPViewCollection : IEnumerable
    {
        private readonly List<SPView> views;

        internal SPViewCollection(IEnumerable<SPView> views)
        {
            this.views = views.ToList();
        }

        /// <summary>
        /// Null when no view has this title.
        /// </summary>
        public SPView this[string title]
        {
            get { return views.FirstOrDefault(v => v.Title == title); }
        }

        public IEnumerator GetEnumerator()
        {
            return views.GetEnumerator();
        }
    }

    public enum SPFieldType
    {
        Text,
        Note,
        DateTime,
        Choice,
        MultiChoice
    }

    public class SPField
    {
        internal SPField(XElement definition)
        {
            InternalName = (string)definition.Attribute("Name");
            Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)definition.Attribute("Type"));
            Hidden = (string)definition.Attribute("Hidden") == "TRUE";
        }

        public string InternalName { get; private set; }

        public SPFieldType Type { get; private set; }

        public bool Hidden { get; private set; }

        /// <summary>
        /// Multiple lines of text and multiple choices can't be sorted on.
        /// </summary>
        public bool Sortable
        {
            get { return Type != SPFieldType.Note && Type != SPFieldType.MultiChoice; }
        }
    }

    public class SPFieldChoice : SPField
    {
        internal SPFieldChoice(XElement definition) : base(definition)
        {
            Choices = new StringCollection();
            Choices.AddRange(definition.Descendants("CHOICE").Select(c => c.Value).ToArray());
        }

        public StringCollection Choices { get; private set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields;

        internal SPFieldCollection(IEnumerable<SPField> fields)
        {
            this.fields = fields.ToList();
        }

        /// <summary>
        /// Null when no field has this name; the definitions give one name, so static and internal
        /// names are the same here.
        /// </summary>
        public SPField TryGetFieldByStaticName(string staticName)
        {
            return fields.FirstOrDefault(f => f.InternalName == staticName);
        }

        internal SPField GetFieldByInternalName(string name)
        {
            var field = TryGetFieldByStaticName(name);
            if (field == null)
                throw new ArgumentException(string.Format("Field '{0}' does not exist in the list.", name));
            return field;
        }

        public IEnumerator GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        /// <summary>
        /// The web (or site) the feature is activated on.
        /// </summary>
        public object Parent { get; set; }
    }
}
