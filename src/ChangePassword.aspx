<%@ Page Language="C#" MasterPageFile="~/Default.Master" Inherits="RalbeTec.ILLiad.WebCirculation.ChangePassword" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderDefault" runat="server">
    <h2><asp:Literal runat="server" Text="<%$ Resources:WebResources, ChangePasswordText %>" /></h2>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" CssClass="failure" />
    <p>New password <asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" /></p>
    <p>Confirm password <asp:TextBox ID="TextBoxConfirmPassword" runat="server" TextMode="Password" /></p>
    <asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="TextBoxPassword" Display="None" ErrorMessage="Enter the new password." />
    <asp:CompareValidator ID="PasswordValidator" runat="server" ControlToValidate="TextBoxPassword" ControlToCompare="TextBoxConfirmPassword" Display="None" ErrorMessage="The two passwords do not match." />
    <p><asp:Button ID="ChangePasswordButton" runat="server" Text="<%$ Resources:WebResources, ChangePasswordText %>" OnClick="ChangePasswordButton_Click" /></p>
</asp:Content>
