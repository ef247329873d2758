<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreateInvoice.aspx.cs" Inherits="Membersystem.CreateInvoice" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Opret faktura</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>E-mail: <asp:TextBox ID="Email" runat="server" /></div>
        <div>Pris: <asp:TextBox ID="Price" runat="server" /></div>
        <div>
            <asp:Button ID="Submit" runat="server" Text="Send faktura" OnClick="Submit_OnClick" />
            <asp:Button ID="Cancel" runat="server" Text="Annuller" OnClick="Cancel_OnClick" />
        </div>
        <asp:Label ID="errorlabel" runat="server" Visible="false" />
    </form>
</body>
</html>
