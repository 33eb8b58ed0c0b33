namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class DefaultMain
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanelDefault;

        protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl PageControlSearch;

        protected global::System.Web.UI.WebControls.Panel PanelSearchRequests;

        protected global::System.Web.UI.WebControls.TextBox TextBoxCriteriaRequests;

        protected global::System.Web.UI.WebControls.Button ButtonSearchRequests;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView GridViewRequests;

        protected global::System.Web.UI.WebControls.Panel PanelSearchUsers;

        protected global::System.Web.UI.WebControls.TextBox TextBoxCriteriaUsers;

        protected global::System.Web.UI.WebControls.Button ButtonSearchUsers;

        protected global::DevExpress.Web.ASPxGridView.ASPxGridView GridViewUsers;
    }
}
