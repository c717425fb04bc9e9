using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class MessagePageTests
{
    /// <summary>
    /// Redirects are not followed, so a test can check the 302 itself; relative paths resolve under
    /// /Account/.
    /// </summary>
    static HttpClient Client() =>
        new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/Account/") };

    static async Task<HttpClient> SignIn(int userId)
    {
        var client = Client();
        // The response is ignored; the handler's cookie container keeps the session cookie, which
        // signs in later requests.
        await client.PostAsync("Login.aspx", new FormUrlEncodedContent([new("userId", $"{userId}")]));
        return client;
    }

    static Task<string> View(HttpClient client, string query) => client.GetStringAsync("Message.aspx" + query);

    static async Task<string> Reply(HttpClient client, string query, string text)
    {
        // Collects fields whose names start with two underscores, such as __VIEWSTATE, from a
        // fresh GET; the pattern only matches tags that give name before value.
        var fields = Regex.Matches(await View(client, query), "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        fields["txtReply"] = text;
        // The button's name and value tell the page which submit was pressed, so its reply handler
        // runs.
        fields["btnSubmit"] = "回复";
        var response = await client.PostAsync("Message.aspx" + query, new FormUrlEncodedContent(fields));
        // A non-2xx status throws here, so the error texts that callers check must arrive in a
        // successful page.
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task SignedOutVisitGoesToSignIn()
    {
        var response = await Client().GetAsync("Message.aspx?prj=1");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("/Account/Login.aspx?MainTab=UserLogin", response.Headers.Location.ToString());
    }

    [Fact]
    public async Task ProjectThreadListsTheMembersMessagesAndMarksThemRead()
    {
        var li = await SignIn(2);
        var page = await View(li, "?prj=1");
        Assert.Contains("项目申请", page);
        Assert.Contains("何时审核？", page);
        Assert.DoesNotContain("另一份申请", page);
        // The first view still shows Unread, and the second shows Read, so viewing a thread marks
        // its messages read.
        Assert.Contains("Unread", page);
        Assert.Contains("Read<br />申请已收到", await View(li, "?prj=1"));
    }

    [Fact]
    public async Task ProposalThreadShowsProposalApplication()
    {
        var page = await View(await SignIn(5), "?proposal=1");
        Assert.Contains("提议申请", page);
        Assert.Contains("想加入提议", page);
    }

    [Fact]
    public async Task SystemThreadListsSystemMessagesAndAnEmptyThreadIs404()
    {
        var wang = await SignIn(3);
        var page = await View(wang, "?prj=2&category=System");
        Assert.Contains("初审通过", page);
        Assert.DoesNotContain("谢谢审核", page);
        // A project where the member has no messages answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await wang.GetAsync("Message.aspx?prj=99")).StatusCode);
    }

    [Fact]
    public async Task SystemReplyReachesTheOtherPartyOfTheSystemThread()
    {
        await Reply(await SignIn(3), "?prj=2&category=System", "回复甲");
        Assert.Contains("回复甲", await View(await SignIn(1), "?prj=2&category=System"));
    }

    [Fact]
    public async Task ProposalReplyReachesTheOtherPartyOfTheLastMessage()
    {
        await Reply(await SignIn(5), "?proposal=1", "回复乙");
        Assert.Contains("回复乙", await View(await SignIn(3), "?proposal=1"));
    }

    [Fact]
    public async Task ProjectReplyReachesTheRecipientAndEmailsThem()
    {
        await Reply(await SignIn(5), "?prj=3", "回复丙");
        Assert.Contains("Unread<br />回复丙", await View(await SignIn(1), "?prj=3"));
        // Each mail file's body, after the first blank line, is decoded as base64 UTF-8 text;
        // Single requires exactly one mail to contain the reply.
        var mail = Directory.GetFiles("/tmp/wa-mail").Select(File.ReadAllText).Single(eml =>
            Encoding.UTF8.GetString(Convert.FromBase64String(eml[(eml.IndexOf("\r\n\r\n") + 4)..])).Contains("回复丙"));
        Assert.Contains("<staff@example.com>", mail);
    }

    [Fact]
    public async Task ReplyErrorPaths()
    {
        var li = await SignIn(2);
        Assert.Contains("不能回复空信息！", await Reply(li, "?prj=4", ""));
        var failed = await Reply(li, "?prj=4", "回复丁");
        Assert.Contains("发送失败,如果多次尝试失败请联系管理员！", failed);
        Assert.Contains("回复丁", failed);
        // The relative path climbs from the test output folder to the log under the site's
        // App_Data that Logger appends to.
        Assert.Contains("ArgumentException", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../src/App_Data/error.log")));
    }
}
