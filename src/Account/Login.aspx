<%@ Page Language="C#" %>
<%-- Stand-in for the site's sign-in: a known member id, no password, is kept in Session. --%>
<script runat="server">
    string message;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST") return;
        int.TryParse(Request.Form["userId"], out int userId);
        var user = new QuasaLia.WADAL.Users.User().GetModel(userId);
        if (user == null) message = "没有这个会员";
        else
        {
            Session["LoginUser"] = new WACommon.Web.LoginUser { UserId = user.UserId, DisplayName = user.NickName };
            message = "已登录：" + user.NickName;
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登录</title></head>
<body>
<form method="post">会员号 <input name="userId" /> <button>登录</button></form>
<p><%: message %></p>
</body>
</html>
