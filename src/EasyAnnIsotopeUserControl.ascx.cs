/*
 * Loads the items of the configured list through one of its views and prepares the filter and sort
 * data that the markup uses, reading every setting from the hosting web part. Page_Load looks up
 * the list in the current web and runs the view's query into Items. It then copies the choices of
 * the filter field into FilterByChoices and splits the sort setting into SortByChoices. Any
 * failure along the way is written to the errorMsg element through e_setErrorMsg. WebPart must be
 * set before Page_Load runs, because each setting property reads through it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Easy.Announcement.EasyAnnIsotopeWebPart;

namespace Easy.Announcement
{
    public partial class EasyAnnIsotopeUserControl : UserControl
    {
        /// <summary>
        /// The web part sets this in its CreateChildControls right after loading the control,
        /// before the control is added to the page.
        /// </summary>
        public EasyAnnIsotopeWebPart.EasyAnnIsotopeWebPart WebPart { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            // TryGetList returns null instead of throwing when no list has this title, which leads
            // to the message in the else branch.
            var list = SPContext.Current.Web.Lists.TryGetList(ListName);
            if (list != null)
            {
                try
                {
                    // Any exception from here on, such as from looking up the view or running its
                    // query, ends in the catch below.
                    var view = list.Views[ViewName];

                    if (view != null)
                    {
                        // Only the view's query text is carried into the new SPQuery; no other
                        // view setting is set on it.
                        Items = list.GetItems(new SPQuery() {
                            Query = view.Query
                        });

                        if (!string.IsNullOrEmpty(FilterByField))
                        {
                            var field = list.Fields.TryGetFieldByStaticName(FilterByField);
                            if (field != null)
                            {
                                // The choices of a Choice field are copied in order; on any other
                                // field type, or when no filter is set, FilterByChoices stays
                                // null.
                                if (field is SPFieldChoice)
                                {
                                    var choices = (field as SPFieldChoice);
                                    FilterByChoices = new string[choices.Choices.Count];
                                    choices.Choices.CopyTo(FilterByChoices, 0);
                                }
                                else
                                {
                                    e_setErrorMsg(string.Format("Field \"{0}\" is not a CHOICE type. Please select one that is CHOICE Type for Filter.", FilterByField));
                                }
                            }
                            else
                            {
                                e_setErrorMsg(string.Format("Unable to locate \"{0}\" field of \"{1}\" List in current web.", FilterByField, ListName));
                            }
                        }

                        if (!string.IsNullOrEmpty(SortByFields))
                        {
                            // For example, "Title;PublishDate;" gives { "Title", "PublishDate" },
                            // and the trailing separator adds no empty entry.
                            SortByChoices = SortByFields.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            // An empty array rather than null, so the markup and GetSortByDataJSON
                            // see no sort fields.
                            SortByChoices = new string[] { };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message puts the exception's stack trace after an HTML line break.
                    e_setErrorMsg(string.Format("Unable to render \"{0}\" view of \"{1}\" List in current web. <br/>{2}", ViewName, ListName, ex.StackTrace));
                }
            }
            else
            {
                e_setErrorMsg(string.Format("Unable to locate \"{0}\" list in current web.", ListName));
            }
        }

        /// <summary>
        /// For example, "Company News" gives "company_news"; only spaces are replaced, and a null
        /// name throws.
        /// </summary>
        public string GetCSSClassName(string name)
        {
            return name.Replace(' ', '_').ToLower();
        }

        #region Property
        protected string ListName
        {
            get
            {
                return WebPart.ListName;
            }
        }

        protected string TitleField
        {
            get
            {
                return WebPart.TitleField;
            }
        }

        protected string PublishDateField
        {
            get
            {
                return WebPart.PublishDateField;
            }
        }

        protected string SummaryField
        {
            get
            {
                return WebPart.SummaryField;
            }
        }

        protected string ViewName
        {
            get
            {
                return WebPart.ViewName;
            }
        }

        protected string FilterByField
        {
            get
            {
                return WebPart.FilterByField;
            }
        }

        protected string[] FilterByChoices { get; set; }

        protected string SortByFields
        {
            get
            {
                return WebPart.SortByFields;
            }
        }

        protected string[] SortByChoices { get; set; }

        /// <summary>
        /// Maps each lower-cased sort field to the same name with a leading dot, e.g. { "Title",
        /// "PublishDate" } gives {"title":".title","publishdate":".publishdate"}. With no sort
        /// fields the result is "{}".
        /// </summary>
        protected string GetSortByDataJSON()
        {
            var sortConfig = new Dictionary<string, string>();
            if (SortByChoices != null && SortByChoices.Length > 0)
            {
                foreach (string item in SortByChoices)
                {
                    var fieldString = item.ToLower();
                    // Two saved names that differ only by case, such as "Title;title;", give one entry.
                    sortConfig[fieldString] = "." + fieldString;
                }
            }

            var jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsSerializer.Serialize(sortConfig);
        }

        protected SPListItemCollection Items { get; set; }
        #endregion

        /// <summary>
        /// The text is set as raw HTML, and the element is shown only when the text is non-empty;
        /// each call replaces the previous message, so a later error overwrites an earlier one.
        /// </summary>
        private void e_setErrorMsg(string text)
        {
            this.errorMsg.InnerHtml = text;
            this.errorMsg.Visible = !string.IsNullOrEmpty(text);
        }

    }
}
