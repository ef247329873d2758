<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CreateMember.aspx.cs" Inherits="Membersystem.CreateMember" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Opret medlem</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
        <script type="text/javascript">
            function zipCodeChanged(zipCode) {
                PageMethods.ZipCode_OnTextChanged(zipCode, function (city) {
                    if (city == "City not found") {
                        document.getElementById("<%= City.ClientID %>").value = "By ikke fundet";
                    } else {
                        document.getElementById("<%= City.ClientID %>").value = city;
                        document.getElementById("<%= City2.ClientID %>").value = city;
                    }
                });
            }
        </script>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <Triggers>
                <asp:PostBackTrigger ControlID="Submit" />
            </Triggers>
            <ContentTemplate>
                <div>Navn: <asp:TextBox ID="Name" runat="server" /></div>
                <div>E-mail: <asp:TextBox ID="Email" runat="server" /></div>
                <div>Fødselsdag: <asp:TextBox ID="Birthday" runat="server" /></div>
                <div>Telefon: <asp:TextBox ID="Phone" runat="server" /></div>
                <div>Adresse: <asp:TextBox ID="Address" runat="server" /></div>
                <div>Postnummer: <asp:TextBox ID="ZipCode" runat="server" onchange="zipCodeChanged(this.value)" /></div>
                <div>By: <asp:TextBox ID="City" runat="server" ReadOnly="true" />
                    <asp:TextBox ID="City2" runat="server" style="display:none" /></div>
                <div id="Member" runat="server">
                    <asp:Label ID="MemberTypeText" runat="server" Text="Medlemstype:" />
                    <asp:DropDownList ID="MemberType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MemberType_OnSelectedIndexChanged">
                        <asp:ListItem>Bestyrelse</asp:ListItem>
                        <asp:ListItem>Medlem</asp:ListItem>
                    </asp:DropDownList>
                </div>
                <div><span id="PositionLabel" runat="server">Position:</span> <asp:TextBox ID="Position" runat="server" /></div>
                <div>
                    <asp:Button ID="Submit" runat="server" Text="Opret" OnClick="Submit_Click" />
                    <asp:Button ID="Cancel" runat="server" Text="Annuller" OnClick="Cancel_Click" />
                </div>
                <asp:Label ID="errorlabel" runat="server" Visible="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
