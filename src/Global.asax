<%@ Application Language="C#" %>
<script runat="server">
    // Mono wraps a page's HttpException as 500: the base exception is put back, so that 404 stays 404.
    void Application_Error(object sender, EventArgs e)
    {
        Exception error = Server.GetLastError().GetBaseException();
        Server.ClearError();
        Context.AddError(error);
    }
</script>
