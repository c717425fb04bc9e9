/*
 * Data access over MySQL. DbHelper opens a fresh connection from the WADB connection string for
 * each call, runs one command and disposes both. Rows are mapped back to models by matching
 * property names to column names. Message builds its INSERT and UPDATE SET list once from its
 * model's properties. Its thread queries select one member's messages on a project or proposal
 * ordered by CreatedTime, then MessageID, so the last row is the newest message.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using MySqlConnector;
using Model = QuasaLia.WAModel.Users;

namespace QuasaLia.WADAL
{
    public static class DbHelper
    {
        /// <summary>
        /// The connection and command are disposed as soon as run returns, so run must finish
        /// reading first; Query does this by loading everything into a DataTable.
        /// </summary>
        private static T Run<T>(string sql, MySqlParameter[] parameters, Func<MySqlCommand, T> run)
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["WADB"].ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                // The params arrays always supply an array, empty when a call passes no
                // parameters.
                command.Parameters.AddRange(parameters);
                connection.Open();
                return run(command);
            }
        }

        public static DataTable Query(string sql, params MySqlParameter[] parameters) => Run(sql, parameters, command =>
        {
            var table = new DataTable();
            table.Load(command.ExecuteReader());
            return table;
        });

        // The last row as a model whose properties are its columns, or null.
        public static T Last<T>(DataTable table) where T : class, new()
        {
            if (table.Rows.Count == 0) return null;
            var model = new T();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Every model property needs a column of the same name or the row indexer throws;
                // extra columns are ignored, and DBNull becomes null.
                object value = table.Rows[table.Rows.Count - 1][property.Name];
                property.SetValue(model, value is DBNull ? null : value);
            }
            return model;
        }

        public static int Execute(string sql, params MySqlParameter[] parameters) => Run(sql, parameters, c => c.ExecuteNonQuery());

        public static object Scalar(string sql, params MySqlParameter[] parameters) => Run(sql, parameters, c => c.ExecuteScalar());
    }
}

namespace QuasaLia.WADAL.Users
{
    public class User
    {
        /// <summary>
        /// SELECT * returns all columns, so Last can fill each User property; the result is null
        /// when no row matches.
        /// </summary>
        public Model.User GetModel(int userId) =>
            DbHelper.Last<Model.User>(DbHelper.Query("SELECT * FROM `User` WHERE UserId = @UserId", new MySqlParameter("@UserId", userId)));
    }

    public class Message
    {
        private static readonly PropertyInfo[] Properties = typeof(Model.Message).GetProperties();
        private static readonly string Set = string.Join(", ", Properties.Where(p => p.Name != "MessageID").Select(p => "`" + p.Name + "` = @" + p.Name));

        public Model.Message GetModel(int messageId) =>
            DbHelper.Last<Model.Message>(DbHelper.Query("SELECT * FROM Message WHERE MessageID = @MessageID",
                new MySqlParameter("@MessageID", messageId)));

        /// <summary>
        /// The INSERT returns no rows, so ExecuteScalar reads the new id from the SELECT that
        /// follows it in the same batch.
        /// </summary>
        public int Add(Model.Message model) =>
            Convert.ToInt32(DbHelper.Scalar("INSERT INTO Message SET " + Set + "; SELECT LAST_INSERT_ID();", Parameters(model)));

        public bool Update(Model.Message model) =>
            DbHelper.Execute("UPDATE Message SET " + Set + " WHERE MessageID = @MessageID", Parameters(model)) > 0;

        public DataTable GetFrontProjectMessage(int userId, int projectId) => Thread(userId, "ProjectId", projectId, null);

        public DataTable GetFrontMyMessage(int userId, int projectId) =>
            Thread(userId, "ProjectId", projectId, Model.MessageCategory.System.ToString());

        public DataTable GetFrontProposalMessage(int userId, int proposalId) => Thread(userId, "ProposalId", proposalId, null);

        public Model.Message GetLastFrontUserProposalMessage(int userId, int proposalId) =>
            DbHelper.Last<Model.Message>(GetFrontProposalMessage(userId, proposalId));

        /// <summary>
        /// Takes projectId before userId, the reverse of GetFrontProjectMessage, and returns null
        /// for an empty thread.
        /// </summary>
        public Model.Message GetLastFrontUserProjectMessage(int projectId, int userId) =>
            DbHelper.Last<Model.Message>(GetFrontProjectMessage(userId, projectId));

        // The other party of the member's newest System message on the project.
        public int GetMyTargetUserForFrontToFront(int userId, int projectId)
        {
            Model.Message last = DbHelper.Last<Model.Message>(GetFrontMyMessage(userId, projectId));
            // With no System message, last is null and this throws. Otherwise, member 3 on a
            // message From 3 To 1 gets 1; a null on the chosen side makes the cast throw.
            return (int)(last.From == userId ? last.To : last.From);
        }

        // The messages the member sent or received on one project or proposal, oldest first.
        private static DataTable Thread(int userId, string idColumn, int id, string category) =>
            DbHelper.Query("SELECT * FROM Message WHERE (`From` = @UserId OR `To` = @UserId) AND " + idColumn + " = @Id "
                + "AND (@Category IS NULL OR MsgCategory = @Category) ORDER BY CreatedTime, MessageID",
                new MySqlParameter("@UserId", userId), new MySqlParameter("@Id", id), new MySqlParameter("@Category", category));

        /// <summary>
        /// One parameter per property, MessageID included, named "@" plus the property name so it
        /// lines up with Set and the WHERE clauses.
        /// </summary>
        private static MySqlParameter[] Parameters(Model.Message model) =>
            Properties.Select(p => new MySqlParameter("@" + p.Name, p.GetValue(model))).ToArray();
    }
}
