<%@ Page Language="C#" MasterPageFile="~/Default.Master" Inherits="RalbeTec.ILLiad.WebCirculation.WebForm1" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderDefault" runat="server">
    <asp:Repeater ID="RepeaterSites" runat="server">
        <ItemTemplate>
            <div><asp:LinkButton ID="LinkButtonSite" runat="server" CommandArgument="Site" Text="<%# Container.DataItem %>" OnClick="mainMenu_Click" /></div>
        </ItemTemplate>
    </asp:Repeater>
</asp:Content>
