<%@ Page Language="C#" MasterPageFile="~/Default.Master" Inherits="RalbeTec.ILLiad.WebCirculation.ViewUser" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderDefault" runat="server">
    <p><asp:Label ID="labelCleared" runat="server" /></p>
    <asp:FormView ID="FormView" runat="server" RenderOuterTable="false">
        <ItemTemplate>
            <dl>
                <dt>Username</dt><dd><%# HttpUtility.HtmlEncode(Eval("Username")) %></dd>
                <dt>Name</dt><dd><%# HttpUtility.HtmlEncode(Eval("LastName")) %>, <%# HttpUtility.HtmlEncode(Eval("FirstName")) %></dd>
                <dt>E-mail</dt><dd><%# HttpUtility.HtmlEncode(Eval("EMailAddress")) %></dd>
                <dt>Phone</dt><dd><%# HttpUtility.HtmlEncode(Eval("Phone")) %></dd>
                <dt>Department</dt><dd><%# HttpUtility.HtmlEncode(Eval("Department")) %></dd>
                <dt>Status</dt><dd><%# HttpUtility.HtmlEncode(Eval("Status")) %></dd>
                <dt>Site</dt><dd><%# HttpUtility.HtmlEncode(Eval("NVTGC")) %></dd>
                <dt>Delivery location</dt><dd><%# HttpUtility.HtmlEncode(Eval("DeliveryLocation")) %></dd>
            </dl>
            <dx:ASPxGridView ID="GridViewUserRequests" runat="server" AutoGenerateColumns="false">
                <Columns>
                    <asp:HyperLinkField HeaderText="TransactionNumber" DataTextField="TransactionNumber" DataNavigateUrlFields="TransactionNumber" DataNavigateUrlFormatString="ViewRequest.aspx?TransactionNumber={0}" />
                    <asp:BoundField HeaderText="Title" DataField="Title" />
                    <asp:BoundField HeaderText="Author" DataField="Author" />
                    <asp:BoundField HeaderText="TransactionStatus" DataField="TransactionStatus" />
                    <asp:BoundField HeaderText="DueDate" DataField="DueDate" DataFormatString="{0:d}" />
                </Columns>
            </dx:ASPxGridView>
        </ItemTemplate>
        <EmptyDataTemplate>
            <dx:ASPxGridView ID="GridViewUserRequests" runat="server" AutoGenerateColumns="false" />
        </EmptyDataTemplate>
    </asp:FormView>
</asp:Content>
