<%@ Page Language="C#" MasterPageFile="~/Default.Master" Inherits="RalbeTec.ILLiad.WebCirculation.DefaultMain" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderDefault" runat="server">
    <asp:UpdatePanel ID="UpdatePanelDefault" runat="server">
        <ContentTemplate>
            <dx:ASPxPageControl ID="PageControlSearch" runat="server">
                <asp:Panel ID="PanelSearchRequests" runat="server" DefaultButton="ButtonSearchRequests">
                    <asp:TextBox ID="TextBoxCriteriaRequests" runat="server" />
                    <asp:Button ID="ButtonSearchRequests" runat="server" Text="Search requests" OnClick="ButtonSearchRequests_Click" />
                    <dx:ASPxGridView ID="GridViewRequests" runat="server" AutoGenerateColumns="false">
                        <Columns>
                            <asp:HyperLinkField HeaderText="TransactionNumber" DataTextField="TransactionNumber" DataNavigateUrlFields="TransactionNumber" DataNavigateUrlFormatString="ViewRequest.aspx?TransactionNumber={0}" />
                            <asp:BoundField HeaderText="Title" DataField="Title" />
                            <asp:BoundField HeaderText="Author" DataField="Author" />
                            <asp:BoundField HeaderText="TransactionStatus" DataField="TransactionStatus" />
                            <asp:BoundField HeaderText="Username" DataField="Username" />
                        </Columns>
                    </dx:ASPxGridView>
                </asp:Panel>
                <asp:Panel ID="PanelSearchUsers" runat="server" DefaultButton="ButtonSearchUsers">
                    <asp:TextBox ID="TextBoxCriteriaUsers" runat="server" />
                    <asp:Button ID="ButtonSearchUsers" runat="server" Text="Search patrons" OnClick="ButtonSearchUsers_Click" />
                    <dx:ASPxGridView ID="GridViewUsers" runat="server" AutoGenerateColumns="false">
                        <Columns>
                            <asp:TemplateField HeaderText="Username"><ItemTemplate><a href="ViewUser.aspx?Username=<%# HttpUtility.UrlEncode(Convert.ToString(Eval("Username"))) %>"><%# HttpUtility.HtmlEncode(Eval("Username")) %></a></ItemTemplate></asp:TemplateField>
                            <asp:BoundField HeaderText="LastName" DataField="LastName" />
                            <asp:BoundField HeaderText="FirstName" DataField="FirstName" />
                            <asp:BoundField HeaderText="Department" DataField="Department" />
                            <asp:BoundField HeaderText="Status" DataField="Status" />
                            <asp:BoundField HeaderText="ActiveRequests" DataField="ActiveRequests" />
                        </Columns>
                    </dx:ASPxGridView>
                </asp:Panel>
            </dx:ASPxPageControl>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
