/*
 * Builds the web part's settings panel: a drop-down of the visible lists and, once a list is
 * picked, controls filled from that list's views and fields. These are drop-downs for the view and
 * the field mapping, a filter drop-down and a multi-select sort list. OnInit builds everything; on
 * the first show it selects the web part's saved values, and on later postbacks it rebuilds the
 * same controls for the posted list so the posted selections attach to them again. Changing the
 * list posts back, and ListDDL_SelectedIndexChanged rebinds the dependent controls in place.
 * ApplyChanges writes the selections back to the web part, and the dependent control fields stay
 * null while no list is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Web.UI.WebControls;
using Easy.Announcement.EasyAnnIsotopeWebPart;

namespace Easy.Announcement.EasyAnnIsotopeWebPart
{
    public class EasyAnnIsotopeEditorPart : EditorPart
    {


        protected override void OnInit(EventArgs e)
        {
            this.Title = "Easy Settings";
            e_listName    =    this.UniqueID + "_listName";
            e_viewName    =    this.UniqueID + "_viewName";
            e_filterBy    =    this.UniqueID + "_filterBy";
            e_sortBy      =    this.UniqueID + "_sortBy";

            // The panel must exist before the dependent controls are built, because
            // e_loadDropDownList and e_loadListBox append to this field.
            panel = new Panel();

            // -------------- SETTING LIST SETTINGS -------------- //
            listDDL = new DropDownList();
            listDDL.ID = "ListDDL";
            listDDL.Width = Unit.Percentage(100);

            List<string> choicesLS = new List<string>();
            choicesLS.Add(e_emptyChoice);
            // Only lists not marked hidden are offered, by title, after "(None)", so a new editor
            // starts with no list picked.
            choicesLS.AddRange(SPContext.Current.Web.Lists.Cast<SPList>()
                .Where(l => !l.Hidden).Select(l => l.Title).ToList());
            listDDL.DataSource = choicesLS;
            listDDL.DataBind();
            // A change of list posts back at once and raises ListDDL_SelectedIndexChanged.
            listDDL.AutoPostBack = true;
            listDDL.SelectedIndexChanged += ListDDL_SelectedIndexChanged;

            e_appendHeader(panel, "List Settings");
            e_appendLabel(panel, "List Name", "");
            e_appendBody(panel, listDDL);

            // The saved values are pushed into the controls only on the first load; on postbacks
            // the list posted back is selected again, as view state is loaded only after OnInit.
            if (!Initialised)
            {
                // A saved name that is not among the items, for example of a list that was renamed
                // or is now hidden, leaves "(None)" selected and no dependent controls.
                listDDL.SelectedValue = WebPart.ListName;
            }
            else
            {
                listDDL.SelectedValue = PostedListName;
            }

            if (listDDL.SelectedValue != e_emptyChoice)
            {
                e_appendDottedLine(panel);
                // This builds the dependent controls for the selected list, so that the values
                // posted back for them find their items.
                e_renderControlBaseOnListName(panel, listDDL.SelectedValue, false);
            }

            // -------------- END OF LIST SETTINGS-------------- //

            if (!Initialised && viewDDL != null)
            {
                // Each saved value is selected only when it is non-empty; a non-empty value that
                // is not among the bound items makes the SelectedValue setter throw
                // ArgumentOutOfRangeException.
                if (!string.IsNullOrEmpty(WebPart.ViewName))
                    viewDDL.SelectedValue = WebPart.ViewName;
                if (!string.IsNullOrEmpty(WebPart.TitleField))
                    titleFieldDDL.SelectedValue = WebPart.TitleField;
                if (!string.IsNullOrEmpty(WebPart.PublishDateField))
                    publishDateFieldDDL.SelectedValue = WebPart.PublishDateField;
                if (!string.IsNullOrEmpty(WebPart.SummaryField))
                    summaryFieldDDL.SelectedValue = WebPart.SummaryField;
                if (!string.IsNullOrEmpty(WebPart.FilterByField))
                    filterDDL.SelectedValue = WebPart.FilterByField;
                if (!string.IsNullOrEmpty(WebPart.SortByFields))
                {
                    // Saved names such as "Title;PublishDate;" are split, and each item whose
                    // value matches exactly, case included, is selected; names no longer among the
                    // fields select nothing.
                    var fields = WebPart.SortByFields.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string field in fields)
                    {
                        foreach (ListItem fieldItem in sortbyLB.Items)
                        {
                            if (fieldItem.Value == field)
                                fieldItem.Selected = true;
                        }
                    }
                }
            }


            // The panel is added only after all controls have been put into it.
            this.Controls.Add(panel);
            base.OnInit(e);
        }

        public override bool ApplyChanges()
        {
            // Makes sure child controls exist before their selections are read.
            EnsureChildControls();

            // ---------------------- APPLY LIST SETTINGS ---------------------- //

            this.WebPart.ListName = listDDL.SelectedValue;
            // With no list picked there are no dependent controls, and their settings stay as saved.
            if (viewDDL == null)
                return true;
            // The view and the three mapping drop-downs have no "(None)" entry, so each saves
            // whatever item is selected.
            this.WebPart.ViewName = viewDDL.SelectedValue;
            this.WebPart.TitleField = titleFieldDDL.SelectedValue;
            this.WebPart.PublishDateField = publishDateFieldDDL.SelectedValue;
            this.WebPart.SummaryField = summaryFieldDDL.SelectedValue;
            // "(None)" is saved as an empty string, which the user control treats as no filter.
            this.WebPart.FilterByField = filterDDL.SelectedValue == e_emptyChoice ? string.Empty : filterDDL.SelectedValue;

            // ---------------------- END OF APPLY LIST SETTINGS ---------------------- //

            // ---------------------- APPLY TO ANOTHER PROPERTIES ---------------------- //

            if (sortbyLB.SelectedValue != e_emptyChoice)
            { 
                // SelectedValue of a multi-select list box is the first selected item, so this
                // branch runs when "(None)" is not selected; selecting Title and Modified gives
                // "Title;Modified;", and selecting nothing gives an empty string.
                WebPart.SortByFields = string.Empty;
                foreach (ListItem field in sortbyLB.Items)
                {
                    if (field.Selected)
                    {
                        WebPart.SortByFields += field.Value + ";";
                    }
                }
            }
            else
            {
                // "(None)" is the first item, so selecting it, even together with other fields,
                // clears the setting.
                WebPart.SortByFields = string.Empty;
            }

            return true;
        }

        public override void SyncChanges()
        {
            // Only ensures that child controls exist; the saved values are pushed into the
            // controls in OnInit instead.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            // A style block is added to the page header each time the child controls are created.
            Page.Header.Controls.Add(new LiteralControl("<style>.ms-TPBorder {border-spacing: 0px;width: 100%;}</style>"));

            base.CreateChildControls();
        }

        //---------------------------[ BEGIN CUSTOM RENDERING CONTROL METHODS ]---------------------------//

        private void e_appendLabel(Panel panel, string text, string tooltip)
        {
            Label label = new Label()
            {
                Text = text,
                ToolTip = tooltip
            };
            Panel outerPanel = new Panel()
            {
                CssClass = "UserSectionHead"
            };
            outerPanel.Controls.Add(label);
            panel.Controls.Add(outerPanel);
        }

        private void e_appendHeader(Panel panel, string text)
        {
            // The text goes into the HTML unencoded; every caller passes a fixed string.
            panel.Controls.Add(new LiteralControl("<h3>" + text +"</h3>"));
        }

        private void e_appendBody(Panel panel, Control ctrl)
        {
            Panel outerPanel = new Panel()
            {
                CssClass = "UserSectionBody"
            };
            Panel innerPanel = new Panel()
            {
                CssClass = "UserControlGroup"
            };
            innerPanel.Controls.Add(ctrl);
            outerPanel.Controls.Add(innerPanel);
            panel.Controls.Add(outerPanel);
        }

        private void e_appendDottedLine(Panel panel)
        {
            panel.Controls.Add(new LiteralControl("<div style='width:100%' class='UserDottedLine'></div>"));
        }

        /// <summary>
        /// Method to handle the rendering of dependant (based-on list) settings
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="isCallback"></param>
        private void e_renderControlBaseOnListName(Panel panel, string listName, bool isCallback)
        {
            // Looks the list up by title; callers pass only a value chosen in listDDL, which lists
            // titles of the current web.
            var list = SPContext.Current.Web.Lists[listName];

            // Views are listed by title with no "(None)" entry, so a view stays selected whenever
            // the list has any.
            e_loadDropDownList(ref viewDDL, "ViewDDL", "Views", list.Views.Cast<SPView>().Select(v => v.Title).ToList(), false, "");
            e_appendDottedLine(panel);

            // Fields are offered by internal name: Text fields for the title, DateTime fields for
            // the publish date, and Text or Note fields for the summary.
            List<string> titleFields = list.Fields.Cast<SPField>().Where(f => (f.Type == SPFieldType.Text)).Select(f => f.InternalName).ToList();
            List<string> pubDateFields = list.Fields.Cast<SPField>().Where(f => (f.Type == SPFieldType.DateTime)).Select(f => f.InternalName).ToList();
            List<string> summaryFields = list.Fields.Cast<SPField>().Where(f => (f.Type == SPFieldType.Text || f.Type == SPFieldType.Note)).Select(f => f.InternalName).ToList();

            // isCallback is true on the list-change path, where the controls and headers already
            // exist, so the headers are not added twice.
            if (!isCallback)
            {
                e_appendHeader(panel, "Field Mapping");
            }
            e_loadDropDownList(ref titleFieldDDL,        "TitleFieldDDL",        "Title Field",        titleFields,       false, "Only 'Single Line of Text' field will be displayed here");
            e_loadDropDownList(ref publishDateFieldDDL,  "PublishDateFieldDDL",  "Publish Date Field", pubDateFields,     false, "Only 'DateTime' field will be displayed here");
            e_loadDropDownList(ref summaryFieldDDL,      "SummaryFieldDDL",      "Summary Field",      summaryFields,     false, "Only 'Single Line of Text' or 'Multiple Line of Text' field will be displayed here");
            e_appendDottedLine(panel);

            if (!isCallback)
            {
                e_appendHeader(panel, "Additional Option");
            }

            // Both single-choice and multi-choice fields are offered for filtering.
            List<string> strChoiceFields = list.Fields.Cast<SPField>().Where(f => (f.Type == SPFieldType.Choice || f.Type == SPFieldType.MultiChoice)).Select(f => f.InternalName).ToList();
            e_loadDropDownList(ref filterDDL, "FilterDDL", "Filter By", strChoiceFields, true, "Only 'Choice' field will be used as Filter By.");

            // Only fields that are sortable and not hidden can be picked for sorting.
            var sortByFields = list.Fields.Cast<SPField>()
                .Where(f =>
                    f.Sortable == true
                    && f.Hidden == false
                )
                .Select(f => f.InternalName)
                .ToList();
            e_loadListBox(ref sortbyLB, "SortByLB", "Sort By", sortByFields, true, "You can select multiple Sort By field by hitting 'Ctrl' key.");
        }

        /// <summary>
        /// On the first call this creates the control, assigns it through the ref parameter and
        /// appends its label and body to the panel field; on later calls it only rebinds the
        /// existing control to the new choices. With optional set, "(None)" comes first.
        /// </summary>
        private void e_loadDropDownList(ref DropDownList listControl, string id, string title, List<string> choices, bool optional, string tooltip = "")
        {
            List<string> listOfChoices = new List<string>();
            if (optional)
                listOfChoices.Add(e_emptyChoice);
            listOfChoices.AddRange(choices);
            if (listControl == null)
            {
                listControl    = new DropDownList();
                listControl.ID = id;
                listControl.Width = Unit.Percentage(100);
                e_appendLabel(panel, title, tooltip);
                e_appendBody(panel, listControl);
            }
            try
            {
                listControl.DataSource = listOfChoices;
                listControl.DataBind();
            }
            catch (ArgumentOutOfRangeException)
            {
                listControl.ClearSelection();
            }
        }

        /// <summary>
        /// Works like e_loadDropDownList, but builds a list box that allows several items to be
        /// selected.
        /// </summary>
        private void e_loadListBox(ref ListBox listControl, string id, string title, List<string> choices, bool optional, string tooltip)
        {
            List<string> listOfChoices = new List<string>();
            if (optional)
                listOfChoices.Add(e_emptyChoice);
            listOfChoices.AddRange(choices);
            if (listControl == null)
            {
                listControl         = new ListBox();
                listControl.ID      = id;
                listControl.Width   = Unit.Percentage(100);
                listControl.SelectionMode = ListSelectionMode.Multiple;
                e_appendLabel(panel, title, tooltip);
                e_appendBody(panel, listControl);
            }
            try
            {
                listControl.DataSource = listOfChoices;
                listControl.DataBind();
            }
            catch (ArgumentOutOfRangeException)
            {
                listControl.ClearSelection();
            }
        }

        //---------------------------[ END CUSTOM RENDERING CONTROL METHODS ]---------------------------//

        // --------------------------- //

        public void ListDDL_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listDDL.SelectedValue != e_emptyChoice)
            {
                // Rebinds the existing controls to the newly picked list; OnInit has already built
                // them for the posted list, so nothing is appended twice.
                e_renderControlBaseOnListName(panel, listDDL.SelectedValue, true);

                filterDDL.Enabled = true;
                viewDDL.Enabled = true;
                sortbyLB.Enabled = true;
            }
            else
            {
                filterDDL.Enabled = false;
                viewDDL.Enabled = false;
                sortbyLB.Enabled = false;
            }
        }

        // --------------------------- //

        protected bool Initialised
        {
            get
            {
                // View state is loaded only after OnInit, where this is read; once the editor has
                // been shown, its list choice is posted back with the form.
                return PostedListName != null;
            }
        }

        /// <summary>
        /// The list name that the editor's own drop-down posted back, or null before it was shown.
        /// </summary>
        private string PostedListName
        {
            // Reads the raw form value under the drop-down's full name, made of this editor's
            // UniqueID, the separator and "ListDDL"; it is null when the form carries no such
            // field.
            get { return Page.Request.Form[UniqueID + IdSeparator + listDDL.ID]; }
        }

        protected EasyAnnIsotopeWebPart WebPart
        {
            get
            {
                // The cast throws if the part being edited is of another type; CreateEditorParts
                // of EasyAnnIsotopeWebPart creates this editor.
                return (EasyAnnIsotopeWebPart)WebPartToEdit;
            }
        }

        Panel panel = null;

        DropDownList listDDL = null;
        DropDownList viewDDL = null;
        DropDownList titleFieldDDL = null;
        DropDownList publishDateFieldDDL = null;
        DropDownList summaryFieldDDL = null;
        DropDownList filterDDL = null;
        ListBox sortbyLB = null;

        string e_listName = null;
        string e_viewName = null;
        string e_filterBy = null;
        string e_sortBy = null;

        /// <summary>
        /// The same text is the first list choice and the optional entry in the filter and sort
        /// controls, and selections are compared against it.
        /// </summary>
        private const string e_emptyChoice = "(None)";
    }
}
