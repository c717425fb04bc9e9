/*
 * Shared page plumbing: a signed-in user kept in session, query-string readers, and an error log
 * appended under App_Data.
 */
using System.Data;
using System.Web;

namespace WACommon.Web
{
    public class LoginUser
    {
        public int UserId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Any positive id counts as signed in, and a fresh LoginUser has id 0, so it does not.
        /// </summary>
        public bool IsAuthenticated => UserId > 0;
    }

    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// With no LoginUser in session this returns a new empty one, so callers see
        /// IsAuthenticated false instead of null.
        /// </summary>
        public LoginUser CurrentUser => Session["LoginUser"] as LoginUser ?? new LoginUser();
        public QuasaLia.WAModel.Users.User UserInfo { get; set; }
        public DataTable MessageList { get; set; }
        public string Category { get; set; }
    }

    public static class QueryHelper
    {
        public static string QueryString(string name) => HttpContext.Current.Request.QueryString[name];

        /// <summary>
        /// A missing or non-numeric value gives 0; for example "?prj=abc" yields 0.
        /// </summary>
        public static int QueryInt32(string name) => int.TryParse(QueryString(name), out int value) ? value : 0;
    }
}

namespace QuasaLia.WACommon.Log
{
    public static class Logger
    {
        /// <summary>
        /// Each entry is the local time, the exception text and a newline.
        /// </summary>
        public static void WriteErrorLog(System.Exception exception) => System.IO.File.AppendAllText(
            System.Web.Hosting.HostingEnvironment.MapPath("~/App_Data/error.log"), System.DateTime.Now + " " + exception + "\n");
    }
}
