<%@ Page Language="C#" MasterPageFile="~/Default.Master" Inherits="RalbeTec.ILLiad.WebCirculation.ViewRequest" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderDefault" runat="server">
    <p><asp:Label ID="labelCleared" runat="server" /></p>
    <asp:FormView ID="TransactionFormView" runat="server" RenderOuterTable="false">
        <ItemTemplate>
            <dl>
                <dt>Transaction</dt><dd><%# HttpUtility.HtmlEncode(Eval("TransactionNumber")) %></dd>
                <dt>Status</dt><dd><%# HttpUtility.HtmlEncode(Eval("TransactionStatus")) %></dd>
                <dt>Request type</dt><dd><%# HttpUtility.HtmlEncode(Eval("RequestType")) %></dd>
                <dt>Title</dt><dd><%# HttpUtility.HtmlEncode(Eval("LoanTitle")) %></dd>
                <dt>Journal</dt><dd><%# HttpUtility.HtmlEncode(Eval("PhotoJournalTitle")) %></dd>
                <dt>Article</dt><dd><%# HttpUtility.HtmlEncode(Eval("PhotoArticleTitle")) %></dd>
                <dt>Author</dt><dd><%# HttpUtility.HtmlEncode(Eval("LoanAuthor")) %><%# HttpUtility.HtmlEncode(Eval("PhotoArticleAuthor")) %></dd>
                <dt>ILL number</dt><dd><%# HttpUtility.HtmlEncode(Eval("ILLNumber")) %></dd>
                <dt>Due date</dt><dd><%# HttpUtility.HtmlEncode(Eval("DueDate", "{0:d}")) %></dd>
                <dt>Renewals allowed</dt><dd><%# HttpUtility.HtmlEncode(Eval("RenewalsAllowed")) %></dd>
                <dt>Pieces</dt><dd><%# HttpUtility.HtmlEncode(Eval("Pieces")) %></dd>
                <dt>Patron</dt><dd><a href="ViewUser.aspx?Username=<%# HttpUtility.UrlEncode(Convert.ToString(Eval("Username"))) %>"><%# HttpUtility.HtmlEncode(Eval("Username")) %></a></dd>
                <dt>Name</dt><dd><%# HttpUtility.HtmlEncode(Eval("LastName")) %>, <%# HttpUtility.HtmlEncode(Eval("FirstName")) %></dd>
                <dt>Delivery location</dt><dd><%# HttpUtility.HtmlEncode(Eval("DeliveryLocation")) %></dd>
            </dl>
        </ItemTemplate>
    </asp:FormView>
</asp:Content>
