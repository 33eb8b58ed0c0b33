namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class Logon
    {
        protected global::System.Web.UI.WebControls.Literal ApplicationTitle;
        protected global::System.Web.UI.HtmlControls.HtmlForm formLogon;
        protected global::System.Web.UI.WebControls.Label LabelStatus;
        protected global::System.Web.UI.WebControls.TextBox TextBoxUsername;
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword;
        protected global::System.Web.UI.WebControls.Button ButtonLogin;
        protected global::System.Web.UI.WebControls.Literal copyrightLiteral;
    }
}
