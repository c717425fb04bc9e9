<%@ Page Language="C#" Inherits="Account_Message" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>站内信</title></head>
<body>
<form runat="server">
    <h2><asp:Label ID="lblApplicationType" runat="server" /></h2>
    <% foreach (System.Data.DataRow row in MessageList.Rows) { %>
    <p><%: row["CreatedBy"] %> <%: row["CreatedTime"] %> <%: row["Status"] %><br /><%: row["Content"] %></p>
    <% } %>
    <p><%: UserInfo.NickName %>:</p>
    <asp:Label ID="lblMsg" runat="server" /><br />
    <asp:TextBox ID="txtReply" runat="server" TextMode="MultiLine" /><br />
    <asp:Button ID="btnSubmit" runat="server" Text="回复" OnClick="btnSubmit_Click" />
</form>
</body>
</html>
