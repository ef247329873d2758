<%-- Stand-in for the sign-in: whoever gives an email is signed in as the member who has it. --%>
<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Membersystem._Default" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>K19s Venner</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            E-mail: <asp:TextBox ID="Email" runat="server" />
            <asp:Button ID="SignIn" runat="server" Text="Log ind" OnClick="SignIn_Click" />
            <asp:Label ID="SignedIn" runat="server" />
        </div>
        <div>
            <a href="CreateMember.aspx">Opret medlem</a>
            <a href="CreateInvoice.aspx">Opret faktura</a>
        </div>
    </form>
</body>
</html>
