/*
 * Code-behind for a member's message thread page. Page_Load sends unauthenticated visitors to the
 * login page and otherwise calls BindControls. BindControls picks the thread from the prj,
 * proposal and category query values, fills MessageList and UserInfo, and marks every listed
 * message addressed to the member as Read. btnSubmit_Click reads the same query values, stores the
 * trimmed reply to a recipient derived from the thread, and then calls BindControls again so the
 * new reply shows.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.Web;
using Bingo.Infrastructure.Emails;
using System.Data;
using QuasaLia.WACommon.Log;
using QuasaLia.WAModel.Users;
using WACommon.Web;

public partial class Account_Message : WACommon.Web.BasePage
{
    /// <summary>
    /// Data-access helpers created once per page instance and shared by BindControls and
    /// btnSubmit_Click.
    /// </summary>
    private readonly QuasaLia.WADAL.Users.User _dalUser = new QuasaLia.WADAL.Users.User();
    private readonly QuasaLia.WADAL.Users.Message _dalMessage = new QuasaLia.WADAL.Users.Message();
    /// <summary>
    /// These use new to hide base-class members of the same names, and they are set only inside
    /// BindControls.
    /// </summary>
    new public QuasaLia.WAModel.Users.User UserInfo { get; private set; }
    new public DataTable MessageList { get; private set; }
    new public string Category{ get; private set;} 

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!CurrentUser.IsAuthenticated)
        {
            // The return stops BindControls from running for anonymous visitors, since it reads
            // CurrentUser.UserId.
            Response.Redirect("../Account/Login.aspx?MainTab=UserLogin");
            return;
        }

        BindControls();
    }

    /// <summary>
    /// An id of 0 is treated as absent. A request without a project id, including one with no
    /// proposal id at all, lists proposal messages for proposalId.
    /// </summary>
    public void BindControls()
    {
        int prjId = QueryHelper.QueryInt32("prj");
        int proposalId = QueryHelper.QueryInt32("proposal");
        string category = QueryHelper.QueryString("category");
        Category = category;
        // A project id with the System category takes precedence over the plain project and
        // proposal branches, and a project id over a proposal id. btnSubmit_Click keeps that
        // precedence, so the replies match the list shown.
        if (prjId != 0 && category == MessageCategory.System.ToString())
        {
            MessageList = _dalMessage.GetFrontMyMessage(CurrentUser.UserId, prjId);   
        }
        else if (prjId != 0 )
        {
            lblApplicationType.Text = "项目申请";
            MessageList = _dalMessage.GetFrontProjectMessage(CurrentUser.UserId, prjId);
        }
        else if (proposalId != 0|| proposalId == 0)
        {
            lblApplicationType.Text = "提议申请";
            MessageList = _dalMessage.GetFrontProposalMessage(CurrentUser.UserId, proposalId);
        }
        else
        {
            throw new HttpException(404, "record not found");
        }
        
        // An empty thread ends the request with a 404 before UserInfo is loaded or any status is
        // changed.
        if (MessageList.Rows.Count == 0)
        {
            throw new HttpException(404, "record not found");
        }

        UserInfo = _dalUser.GetModel(CurrentUser.UserId);

        int msgId;
        Message modelMessage;
        // Every listed message is reloaded on each bind and saved as Read when it was sent to the
        // member, so the member's own reply stays Unread for its recipient.
        foreach (DataRow row in MessageList.Rows)
        {
            // MessageID is parsed from its string form, so a null or non-numeric cell throws here.
            msgId = int.Parse(row["MessageID"].ToString());
            modelMessage = _dalMessage.GetModel(msgId);
            // Messages the member sent are skipped.
            if (modelMessage.To != CurrentUser.UserId) continue;
            modelMessage.Status = MessageStatus.Read.ToString();
            _dalMessage.Update(modelMessage);
        }
    }

    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        // Invalid validators stop the handler before anything is bound or stored.
        if (!Page.IsValid) return;

        int prjId = QueryHelper.QueryInt32("prj");
        int proposalId = QueryHelper.QueryInt32("proposal");
        string category = QueryHelper.QueryString("category");

        string msgContent;
        if (!string.IsNullOrWhiteSpace(txtReply.Text))
        {
            msgContent = txtReply.Text.Trim();
        }
        else
        {
            lblMsg.Text = "不能回复空信息！";
            // The list is rebound so the page still shows the thread after the postback, and the
            // return keeps the blank reply from being stored.
            BindControls();
            return;
        }

        if (prjId != 0 && category == MessageCategory.System.ToString())
        {
            // In the System thread the recipient comes from this lookup rather than from the last
            // message, and the reply keeps the System category.
            int nextUserID = _dalMessage.GetMyTargetUserForFrontToFront(CurrentUser.UserId, prjId);
            Message message = new Message();
            message.From = CurrentUser.UserId;
            message.To = nextUserID;
            message.Content = msgContent;
            message.CreatedTime = DateTime.Now;
            message.MsgCategory = MessageCategory.System.ToString();
            message.ProjectId = prjId;
            message.Status = MessageStatus.Unread.ToString();
            message.CreatedBy = CurrentUser.DisplayName;
            message.CreatedTime = DateTime.Now;
            // A failed Add is logged and shown in lblMsg, but execution still reaches the reset
            // and rebind at the end.
            try
            {
                _dalMessage.Add(message);

            }
            catch (Exception expt)
            {
                Logger.WriteErrorLog(expt);
                lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
            }
        }
        else
        {
            // The proposal branch needs prjId to be 0, matching the precedence in BindControls.
            if (proposalId != 0 && prjId == 0)
            {
                Message msgModel = _dalMessage.GetLastFrontUserProposalMessage(CurrentUser.UserId, proposalId);
                // With no earlier message there is no one to reply to. The box is disabled and
                // prefixed, and the return skips the final rebind.
                if (msgModel == null)
                {
                    txtReply.Enabled = false;
                    btnSubmit.Enabled = false;
                    txtReply.Text = "无法发送信息:" + txtReply.Text;
                    return;
                }
                int targetUserId = 0;
                // The recipient is the last message's To when it has the User category, and its
                // From for any other category. For example, a last message From 9 To 5 with the
                // System category sends the reply to 9.
                if (msgModel.MsgCategory == MessageCategory.User.ToString())
                {
                    targetUserId = (int)msgModel.To;
                }
                else
                {
                    targetUserId = (int)msgModel.From;
                }

                Message message = new Message();
                message.From = CurrentUser.UserId;
                message.To = targetUserId;
                message.Content = msgContent;
                // Replies are always stored with the User category, so a later reply in this
                // thread reads To from the last message.
                message.MsgCategory = MessageCategory.User.ToString();
                message.ProposalId = proposalId;
                message.Status = MessageStatus.Unread.ToString();
                message.CreatedBy = CurrentUser.DisplayName;
                message.CreatedTime = DateTime.Now;
                try
                {

                    _dalMessage.Add(message);

                }
                catch (Exception expt)
                {
                    Logger.WriteErrorLog(expt);
                    lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
                }
            }
            else if (prjId != 0)
            {


                // This lookup takes the project id first and the user id second, the reverse of
                // the proposal lookup.
                Message msgModel = _dalMessage.GetLastFrontUserProjectMessage(prjId, CurrentUser.UserId);

                if (msgModel == null)
                {
                    txtReply.Enabled = false;
                    btnSubmit.Enabled = false;
                    txtReply.Text = "无法发送信息:" + txtReply.Text;
                    return;
                }


                int targetUserId = 0;
                if (msgModel.MsgCategory == MessageCategory.User.ToString())
                {
                    targetUserId = (int)msgModel.To;
                }
                else
                {
                    targetUserId = (int)msgModel.From;
                }

                Message message = new Message();
                message.From = CurrentUser.UserId;
                message.To = targetUserId;
                message.Content = msgContent;
                message.MsgCategory = MessageCategory.User.ToString();
                message.ProjectId = prjId;
                message.Status = MessageStatus.Unread.ToString();
                message.CreatedBy = CurrentUser.DisplayName;
                message.CreatedTime = DateTime.Now;
                try
                {

                    _dalMessage.Add(message);

                    // Only project replies send an email. It goes out after Add, so an error in
                    // the email steps shows the failure text even though the message was already
                    // stored.
                    BingoEmail bingoEmail = MailServer.Instance.CreateBingoEmail("no-reply");
                    User targetUser = _dalUser.GetModel(targetUserId);
                    MailAddress mailTo = new MailAddress(targetUser.Email, targetUser.NickName);
                    Dictionary<string, string> model = new Dictionary<string, string>();
                    model.Add("nickName", CurrentUser.DisplayName);
                    model.Add("msgContent", msgContent);
                    model.Add("projectId", prjId.ToString());
                    bingoEmail.Send(mailTo, "ActionK", model);

                }
                catch (Exception expt)
                {
                    Logger.WriteErrorLog(expt);
                    lblMsg.Text = "发送失败,如果多次尝试失败请联系管理员！";
                }

            }
            else
            {
                // Reached only when neither a project id nor a proposal id was given.
                throw new HttpException(404, "record not found");
            }
        }

        // The box is cleared and the thread rebound, so the stored reply appears and incoming
        // messages are marked Read again.
        txtReply.Text = "";
        BindControls();
    }
}
