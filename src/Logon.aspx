<%@ Page Language="C#" Inherits="RalbeTec.ILLiad.WebCirculation.Logon" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <h1><asp:Literal ID="ApplicationTitle" runat="server" Text="<%$ Resources:WebResources, ApplicationTitle %>" /></h1>
    <form id="formLogon" runat="server" defaultbutton="ButtonLogin">
        <p><asp:Label ID="LabelStatus" runat="server" CssClass="failure" /></p>
        <p><label for="TextBoxUsername">Username</label> <asp:TextBox ID="TextBoxUsername" runat="server" /></p>
        <p><label for="TextBoxPassword">Password</label> <asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="ButtonLogin" runat="server" Text="Log On" OnClick="ButtonLogin_Click" /></p>
    </form>
    <p><asp:Literal ID="copyrightLiteral" runat="server" Text="<%$ Resources:WebResources, Copyright %>" /></p>
</body>
</html>
