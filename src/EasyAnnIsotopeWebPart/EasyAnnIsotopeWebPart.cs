/*
 * A SharePoint web part that keeps the announcement display settings as shared personalized
 * properties and renders them by loading the user control. It hands itself to that control, which
 * reads all of its settings through it. Its editor collection puts the custom settings editor
 * first, followed by two SharePoint tool parts. Each setting is backed by a field initialised to
 * its default constant, and EasyAnnIsotopeEditorPart writes new values back through the public
 * properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.XPath;
using Easy.Announcement;

namespace Easy.Announcement.EasyAnnIsotopeWebPart
{
    /// <summary>
    /// ToolboxItem(false) keeps the class out of the designer toolbox, and Serializable marks it
    /// for serialization.
    /// </summary>
    [ToolboxItemAttribute(false)]
    [Serializable]
    public class EasyAnnIsotopeWebPart : WebPart
    {
        /// <summary>
        /// The user control must be deployed under the SharePoint 15 control templates at this
        /// path, or LoadControl fails.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/15/Easy.Announcement/EasyAnnIsotopeUserControl.ascx";

        /// <summary>
        /// Each constant initialises its backing field below and is also named in the property's
        /// DefaultValue attribute.
        /// </summary>
        private const string c_ListNameDefault = "Easy Announcement";
        private const string c_ViewNameDefault = "Published";
        private const string c_TitleFieldDefault = "Title";
        private const string c_PublishDateFieldDefault = "PublishDate";
        private const string c_SummaryFieldDefault = "Summary";
        private const string c_FilterByDefault = "";
        private const string c_SortByFieldsDefault = "";

        protected override void CreateChildControls()
        {
            // The loaded control is cast to its code-behind type so the web part can be assigned
            // to it.
            EasyAnnIsotopeUserControl control = (EasyAnnIsotopeUserControl)Page.LoadControl(_ascxPath);
            // This must happen before the control's Page_Load, because its settings properties
            // read through this reference.
            control.WebPart = this;
            Controls.Add(control);
        }

        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList editors = new ArrayList();

            // Easy properties
            EasyAnnIsotopeEditorPart easyEditor = new EasyAnnIsotopeEditorPart();
            // Each editor's ID is built from this web part's ID, so editors of several instances
            // on one page do not clash.
            easyEditor.ID = ID + "_editorPart1";
            editors.Add(easyEditor);

            // Display border property
            WebPartToolPart wpTool = new WebPartToolPart();
            // The standard tool part for appearance and layout is listed second.
            wpTool.ID = ID + "_wpToolPart";
            editors.Add(wpTool);

            // custom property (title and description)
            CustomPropertyToolPart cpTool = new CustomPropertyToolPart();
            cpTool.ID = ID + "_cpToolPart";
            editors.Add(cpTool);

            // now convert the arraylist
            return new EditorPartCollection(editors);
        }

        // === FIELDS =================== //

        [Category("Easy Settings"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_ListNameDefault)]
        public string ListName
        {
            // Shared scope gives one value for all users of the page, and Browsable(false) leaves
            // these properties to the custom editor rather than the generic property grid.
            get { return c_ListName; }
            set { c_ListName = value; }
        }
        private string c_ListName = c_ListNameDefault;

        [Category("Easy Settings"),
        WebDisplayName("View of the list that you want to display."),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_ViewNameDefault)]
        public string ViewName
        {
            get { return c_ViewName; }
            set { c_ViewName = value; }
        }
        private string c_ViewName = c_ViewNameDefault;

        [Category("Easy Settings"),
        WebDisplayName("Announcement Title field"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_TitleFieldDefault)]
        public string TitleField
        {
            get { return c_TitleField; }
            set { c_TitleField = value; }
        }
        private string c_TitleField = c_TitleFieldDefault;

        [Category("Easy Settings"),
        WebDisplayName("Announcement Publish Date field"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_PublishDateFieldDefault)]
        public string PublishDateField
        {
            get { return c_PublishDateField; }
            set { c_PublishDateField = value; }
        }
        private string c_PublishDateField = c_PublishDateFieldDefault;

        [Category("Easy Settings"),
        WebDisplayName("Announcement Summary field"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_SummaryFieldDefault)]
        public string SummaryField
        {
            get { return c_SummaryField; }
            set { c_SummaryField = value; }
        }
        private string c_SummaryField = c_SummaryFieldDefault;

        [Category("Easy Settings"),
        WebDisplayName("Type a field name to filter by (choices field only)"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_FilterByDefault)]
        public string FilterByField
        {
            // An empty value means no filter, as the user control skips filtering when the name is
            // empty.
            get { return c_FilterBy; }
            set { c_FilterBy = value; }
        }
        private string c_FilterBy = c_FilterByDefault;

        [Category("Easy Settings"),
        WebDisplayName("Type a list of field internal names to sort by. e.g. 'title;publishdate;'"),
        Personalizable(PersonalizationScope.Shared),
        Browsable(false),
        DefaultValue(c_SortByFieldsDefault)]
        public string SortByFields
        {
            // The value holds internal names, each followed by ';', such as "Title;PublishDate;"
            // as written by the editor; the user control splits it on ';'.
            get { return c_SortByFields; }
            set { c_SortByFields = value; }
        }
        private string c_SortByFields = c_SortByFieldsDefault;
    }
}
