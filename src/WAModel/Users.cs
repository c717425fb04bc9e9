/*
 * Plain models that the data layer fills by column name, so each property name must match a column
 * of the User or Message table.
 */
using System;

namespace QuasaLia.WAModel.Users
{
    public class User
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string NickName { get; set; }
    }

    public class Message
    {
        public int MessageID { get; set; }
        public int? From { get; set; }
        public int? To { get; set; }
        public string Content { get; set; }
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// Holds a MessageCategory name as text, for example "System", which the SQL compares as a
        /// string.
        /// </summary>
        public string MsgCategory { get; set; }
        public int? ProjectId { get; set; }
        public int? ProposalId { get; set; }
        public string Status { get; set; }
        public string CreatedBy { get; set; }
    }

    public enum MessageCategory { System, User }

    public enum MessageStatus { Read, Unread }
}
