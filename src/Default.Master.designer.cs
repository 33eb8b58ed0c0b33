namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm formMaster;
        protected global::System.Web.UI.ScriptManager ScriptManagerMaster;
        protected global::System.Web.UI.WebControls.Literal ApplicationTitle;
        protected global::System.Web.UI.WebControls.Literal MainMenuHeaderLiteral;
        protected global::System.Web.UI.WebControls.LinkButton homeLink;
        protected global::System.Web.UI.WebControls.LinkButton changeSiteLink;
        protected global::System.Web.UI.WebControls.LinkButton changePasswordLink;
        protected global::System.Web.UI.WebControls.LinkButton logoffLink;
        protected global::System.Web.UI.WebControls.Panel quickTasksPanel;
        protected global::System.Web.UI.WebControls.Literal QuickTasksHeaderLiteral;
        protected global::System.Web.UI.WebControls.Literal QuickTaskLiteral;
        protected global::System.Web.UI.WebControls.Panel QuickCheckOutPanel;
        protected global::System.Web.UI.WebControls.Literal LiteralCheckOutTransactionPrefix;
        protected global::System.Web.UI.WebControls.TextBox TextBoxCheckOutTransaction;
        protected global::System.Web.UI.WebControls.Button ButtonCheckOut;
        protected global::System.Web.UI.WebControls.Panel QuickMarkInTransitPanel;
        protected global::System.Web.UI.WebControls.Literal LiteralMarkInTransitTransactionPrefix;
        protected global::System.Web.UI.WebControls.TextBox TextBoxMarkInTransitTransaction;
        protected global::System.Web.UI.WebControls.Button ButtonMarkInTransit;
        protected global::System.Web.UI.WebControls.Panel QuickCheckInPanel;
        protected global::System.Web.UI.WebControls.Literal LiteralCheckInTransactionPrefix;
        protected global::System.Web.UI.WebControls.TextBox TextBoxCheckInTransaction;
        protected global::System.Web.UI.WebControls.Button ButtonCheckIn;
        protected global::System.Web.UI.WebControls.Panel QuickRenewPanel;
        protected global::System.Web.UI.WebControls.Literal LiteralRenewTransactionPrefix;
        protected global::System.Web.UI.WebControls.TextBox TextBoxRenewTransaction;
        protected global::System.Web.UI.WebControls.Button ButtonRenew;
        protected global::System.Web.UI.WebControls.Panel transactionTasksPanel;
        protected global::System.Web.UI.WebControls.Literal TransactionTasksHeaderLiteral;
        protected global::System.Web.UI.WebControls.Panel PanelTransactionCheckOut;
        protected global::System.Web.UI.WebControls.LinkButton ButtonTransactionCheckOut;
        protected global::System.Web.UI.WebControls.Panel PanelTransactionMarkInTransit;
        protected global::System.Web.UI.WebControls.LinkButton ButtonTransactionMarkInTransit;
        protected global::System.Web.UI.WebControls.Panel PanelTransactionCheckIn;
        protected global::System.Web.UI.WebControls.LinkButton ButtonTransactionCheckIn;
        protected global::System.Web.UI.WebControls.Panel PanelTransactionRenew;
        protected global::System.Web.UI.WebControls.LinkButton ButtonTransactionRenew;
        protected global::System.Web.UI.UpdatePanel UpdatePanelStatusMessages;
        protected global::System.Web.UI.WebControls.Repeater RepeaterStatus;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderDefault;
        protected global::System.Web.UI.WebControls.Literal copyrightLiteral;
    }
}
