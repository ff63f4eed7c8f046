namespace Easy.Announcement
{
    public partial class EasyAnnIsotopeUserControl
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl errorMsg;
    }
}
