// Stand-in for SharePoint's web part page and tool parts: SharePoint can't run here, so this page
// does what the host does for one web part, on Mono's System.Web, which has no WebPartManager,
// zones or edit pane.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// One web part page of one site. The site's web lives as long as the server process; it starts
    /// with a Documents library and the feature not yet activated. The settings (web.config) name the
    /// web part to show, the feature receiver to activate and the list definition for the templates.
    /// With ?edit=1 the page shows the part's editor parts, and Apply or OK keeps the part's
    /// [Personalizable] properties for every later request, as SharePoint's shared personalization.
    /// </summary>
    public class SPWebPartPage : Page
    {
        private const string DocumentLibrary = "<List Title='Document Library'><MetaData><Fields>"
            + "<Field Name='FileLeafRef' Type='Text'/><Field Name='Title' Type='Text'/><Field Name='Modified' Type='DateTime'/>"
            + "</Fields><Views><View DisplayName='All Documents'><Query/></View></Views></MetaData></List>";

        private static SPWeb web;
        private static readonly Dictionary<string, object> personalization = new Dictionary<string, object>();

        private WebPart part;
        private readonly List<EditorPart> editors = new List<EditorPart>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (web == null)
            {
                web = new SPWeb(MapPath(ConfigurationManager.AppSettings["ListDefinition"]));
                web.Lists.Add("Documents", "", new SPListTemplate(XElement.Parse(DocumentLibrary)));
            }
            SPContext.Current = new SPContext { Web = web };

            part = (WebPart)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings["WebPart"], true));
            part.ID = "WebPart1";
            foreach (var property in PersonalizableProperties())
            {
                if (personalization.ContainsKey(property.Name))
                    property.SetValue(part, personalization[property.Name]);
            }

            AddButton(Form, "Activate", "Activate feature", (s, a) => ActivateFeature());
            Form.Controls.Add(new LiteralControl("<a href='?edit=1'>Edit Web Part</a>"));
            // Mono's WebPart can't render itself (Direction throws), so the zone renders its children.
            var zone = new Panel();
            zone.Controls.Add(part);
            zone.SetRenderMethodDelegate((writer, container) =>
            {
                foreach (Control child in ((Control)part).Controls)
                    child.RenderControl(writer);
            });
            Form.Controls.Add(zone);

            if (Request.QueryString["edit"] != null)
            {
                var pane = new Panel();
                Form.Controls.Add(pane);
                var created = (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null);
                foreach (EditorPart editor in created)
                {
                    // The edit zone's work: the editor reads its part in OnInit, and PreRender needs a zone.
                    SetField(editor, "webPartToEdit", part);
                    SetField(editor, "zone", pane);
                    pane.Controls.Add(editor);
                    editors.Add(editor);
                }
                AddButton(pane, "Apply", "Apply", (s, a) => ApplyChanges());
                AddButton(pane, "OK", "OK", (s, a) => { ApplyChanges(); Response.Redirect(Request.Path); });
                AddButton(pane, "Cancel", "Cancel", (s, a) => Response.Redirect(Request.Path));
            }
        }

        private void ActivateFeature()
        {
            var receiver = (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings["FeatureReceiver"], true));
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });
        }

        private void ApplyChanges()
        {
            foreach (var editor in editors)
                editor.ApplyChanges();
            foreach (var property in PersonalizableProperties())
                personalization[property.Name] = property.GetValue(part);
        }

        private IEnumerable<PropertyInfo> PersonalizableProperties()
        {
            return part.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.IsDefined(typeof(PersonalizableAttribute), true));
        }

        private static void AddButton(Control parent, string id, string text, EventHandler click)
        {
            var button = new Button { ID = id, Text = text };
            button.Click += click;
            parent.Controls.Add(button);
        }

        private static void SetField(EditorPart editor, string name, object value)
        {
            typeof(EditorPart).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, value);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// Stand-in for SharePoint's tool part of the common web part properties; renders nothing.
    /// </summary>
    public class WebPartToolPart : EditorPart
    {
        public override bool ApplyChanges()
        {
            return true;
        }

        public override void SyncChanges()
        {
        }
    }

    /// <summary>
    /// Stand-in for SharePoint's tool part of a part's custom properties; renders nothing.
    /// </summary>
    public class CustomPropertyToolPart : EditorPart
    {
        public override bool ApplyChanges()
        {
            return true;
        }

        public override void SyncChanges()
        {
        }
    }
}
