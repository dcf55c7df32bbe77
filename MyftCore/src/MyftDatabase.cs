/*
 * Stores MyftStatus and MyftCategory objects in a SQLite file through two static classes built on
 * DBCommon. Each public method opens its own connection from the shared connection string, runs
 * one command and closes it. Any exception is logged, and the method then returns null, false or
 * what it had read so far. Each class keeps one static SQLiteParameter per written column and
 * reuses those same objects in every command, setting their values before execution. The SQLite
 * rowid is the local key kept in each object's m_id, where -1 means not stored; Create fills it,
 * and Modify and Delete require it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using System.Data.SQLite;

namespace MyftCore
{
	public class DBCommon
	{
        /// <summary>
        /// The data source is a relative file name, so the database file is resolved against the
        /// process's current working directory.
        /// </summary>
        protected static string m_connexionString = @"Data Source=myft.db;Version=3;New=False;Compress=True;";
		
		/// <summary>
		/// Shared by both subclasses and always bound to rowid. In the status table it is distinct
		/// from the id column, which is bound through twid.
		/// </summary>
		protected static SQLiteParameter idParam = new SQLiteParameter("id", DbType.Int32);
        
        /// <summary>
        /// last_insert_rowid() is tracked per connection, so this must run on the connection that
        /// did the insert, right after it. The 64-bit rowid is narrowed to int to fit m_id.
        /// </summary>
        protected static int GetLastInsertId(SQLiteConnection conn)
		{
			SQLiteCommand cmd = new SQLiteCommand("select last_insert_rowid()", conn);
			return Convert.ToInt32(cmd.ExecuteScalar());

		}

    }

    /// <summary>
    /// Maps MyftStatus fields to the status table. Writes use fourteen columns; reads add rowid in
    /// front for fifteen.
    /// </summary>
    public class DBStatus : DBCommon
    {
        #region parameters
        private static SQLiteParameter createdatParam = new SQLiteParameter("createdat", DbType.String);
        private static SQLiteParameter idtwParam = new SQLiteParameter("twid", DbType.Int64);
        private static SQLiteParameter textParam = new SQLiteParameter("text", DbType.String);
        private static SQLiteParameter sourceParam = new SQLiteParameter("source", DbType.String);
        private static SQLiteParameter truncatedParam = new SQLiteParameter("truncated", DbType.Boolean);
        private static SQLiteParameter inreplystatusidParam = new SQLiteParameter("inreplystatusid", DbType.Int64);
        private static SQLiteParameter inreplyuseridParam = new SQLiteParameter("inreplyuserid", DbType.Int64);
        private static SQLiteParameter favoritedParam = new SQLiteParameter("favorited", DbType.Boolean);
        private static SQLiteParameter inreplyscreennameParam = new SQLiteParameter("inreplyscreenname", DbType.String);
        private static SQLiteParameter recipientidParam = new SQLiteParameter("recipientid", DbType.Int32);
        private static SQLiteParameter categoryidParam = new SQLiteParameter("categoryid", DbType.Int32);
        private static SQLiteParameter hiddenParam = new SQLiteParameter("hidden", DbType.Boolean);
        private static SQLiteParameter nameParam = new SQLiteParameter("name", DbType.String);
        private static SQLiteParameter screennameParam = new SQLiteParameter("screenname", DbType.String);
        #endregion

        /// <summary>
        /// Inserts only when no row already has the same service id, so saving a status twice
        /// stores it once. When that check skips the insert, ExecuteNonQuery returns 0, m_id is
        /// left unchanged and the status is still returned.
        /// </summary>
        public static MyftStatus Create(MyftStatus status)
        {
            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                // @twid appears twice: one parameter supplies both the inserted value and the
                // value for the duplicate check.
                SQLiteCommand sqlCmd = new SQLiteCommand("insert into status( createdat, id, " +
                    "text, source, truncated, inreplystatusid, inreplyuserid, favorited, " +
                    "inreplyscreenname, recipientid, categoryid, name, screenname, hidden ) " +
                    "select @createdat, @twid, @text, @source, @truncated, @inreplystatusid, @inreplyuserid, @favorited, " +
                    "@inreplyscreenname, @recipientid, @categoryid, @name, @screenname, @hidden " +
                    "where not exists ( select 1 from status " +
                    "where id=@twid )", sqlConn);

                sqlCmd.Parameters.Add(createdatParam);
                sqlCmd.Parameters.Add(idtwParam);
                sqlCmd.Parameters.Add(textParam);
                sqlCmd.Parameters.Add(sourceParam);
                sqlCmd.Parameters.Add(truncatedParam);
                sqlCmd.Parameters.Add(inreplystatusidParam);
                sqlCmd.Parameters.Add(inreplyuseridParam);
                sqlCmd.Parameters.Add(favoritedParam);
                sqlCmd.Parameters.Add(inreplyscreennameParam);
                sqlCmd.Parameters.Add(recipientidParam);
                sqlCmd.Parameters.Add(categoryidParam);
                sqlCmd.Parameters.Add(nameParam);
                sqlCmd.Parameters.Add(screennameParam);
                sqlCmd.Parameters.Add(hiddenParam);


                // The values are set after Add; the command holds these same parameter objects and
                // reads their Value when it executes.
                createdatParam.Value = status.CreatedAt;
                idtwParam.Value = status.ID;
                textParam.Value = status.Text;
                sourceParam.Value = status.Source;
                truncatedParam.Value = status.Truncated;
                inreplystatusidParam.Value = status.InReplyToStatusID;
                inreplyuseridParam.Value = status.InReplyToUserID;
                favoritedParam.Value = status.Favorited;
                inreplyscreennameParam.Value = status.InReplyToScreenName;
                recipientidParam.Value = status.m_recipientid;
                categoryidParam.Value = status.m_categoryid;
                nameParam.Value = status.Name;
                screennameParam.Value = status.ScreenName;
                hiddenParam.Value = status.m_hidden;
                
                // For example, a fresh status with ID 500 gets its rowid, say 7, into m_id;
                // storing another object with ID 500 affects 0 rows, and its m_id stays -1.
                if (sqlCmd.ExecuteNonQuery() == 1)
                    status.m_id = GetLastInsertId(sqlConn);

                sqlConn.Close();

            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                // Null here can also mean the row was inserted but the rowid lookup that followed
                // threw.
                return null;
            }

            return status;
        }
        
        /// <summary>
        /// Requires a rowid from Create or from one of the readers; a status with m_id -1 is
        /// rejected without touching the database.
        /// </summary>
        public static bool Modify(MyftStatus status)
        {
            if (status.m_id < 0)
                return false;

            bool bdone = false;

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                // Every column is overwritten, so the object must be fully populated; fields left
                // at their defaults replace the stored values.
                SQLiteCommand sqlCmd = new SQLiteCommand("update status set createdat=@createdat, id=@twid, " +
                    "text=@text, source=@source, truncated=@truncated," +
                    "inreplystatusid=@inreplystatusid, inreplyuserid=@inreplyuserid, favorited=@favorited, " +
                    "inreplyscreenname=@inreplyscreenname, recipientid=@recipientid, categoryid=@categoryid, " +
                    "name=@name, screenname=@screenname, hidden=@hidden where rowid=@id" , sqlConn);

                sqlCmd.Parameters.Add(createdatParam);
                sqlCmd.Parameters.Add(idtwParam);
                sqlCmd.Parameters.Add(textParam);
                sqlCmd.Parameters.Add(sourceParam);
                sqlCmd.Parameters.Add(truncatedParam);
                sqlCmd.Parameters.Add(inreplystatusidParam);
                sqlCmd.Parameters.Add(inreplyuseridParam);
                sqlCmd.Parameters.Add(favoritedParam);
                sqlCmd.Parameters.Add(inreplyscreennameParam);
                sqlCmd.Parameters.Add(recipientidParam);
                sqlCmd.Parameters.Add(categoryidParam);
                sqlCmd.Parameters.Add(nameParam);
                sqlCmd.Parameters.Add(screennameParam);
                sqlCmd.Parameters.Add(hiddenParam);
                // @id selects the row by rowid, while @twid rewrites the stored service id, so
                // changing status.ID changes that column for this row.
                sqlCmd.Parameters.Add(idParam);

                createdatParam.Value = status.CreatedAt;
                idtwParam.Value = status.ID;
                textParam.Value = status.Text;
                sourceParam.Value = status.Source;
                truncatedParam.Value = status.Truncated;
                inreplystatusidParam.Value = status.InReplyToStatusID;
                inreplyuseridParam.Value = status.InReplyToUserID;
                favoritedParam.Value = status.Favorited;
                inreplyscreennameParam.Value = status.InReplyToScreenName;
                recipientidParam.Value = status.m_recipientid;
                categoryidParam.Value = status.m_categoryid;
                nameParam.Value = status.Name;
                screennameParam.Value = status.ScreenName;
                hiddenParam.Value = status.m_hidden;
                idParam.Value = status.m_id; 

                // True only when exactly one row matched the rowid; a rowid that no longer exists
                // gives false without an exception.
                if (sqlCmd.ExecuteNonQuery() == 1)
                    bdone = true;

                sqlConn.Close();

            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                return false;
            }

            return bdone;
        }

        /// <summary>
        /// Returns the statuses that are not hidden and have categoryid -1. They are ordered by the
        /// createdat text, which is chronological only if that text format sorts that way.
        /// </summary>
        public static List<MyftStatus> GetAllToSort()
        {
            List<MyftStatus> statuses = new List<MyftStatus>();

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, createdat, id, text, source, truncated, inreplystatusid, inreplyuserid, favorited, " +
                    "inreplyscreenname, recipientid, categoryid, name, screenname, hidden from status where hidden=0 and categoryid=-1 " +
                    "order by createdat", sqlConn);

                // Columns are read by position, so the indexes below must follow the select list:
                // 0 is rowid, 2 the service id, and 10 to 14 the local fields.
                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    // Each row becomes a fresh MyftStatus, and m_id receives the rowid so that the
                    // object can be passed to Modify.
                    MyftStatus status = new MyftStatus();
                    status.m_id = dr.GetInt32(0);
                    status.CreatedAt = dr.GetString(1);
                    status.ID = dr.GetInt64(2);
                    status.Text = dr.GetString(3);
                    status.Source = dr.GetString(4);
                    status.Truncated = dr.GetBoolean(5);
                    status.InReplyToStatusID = dr.GetInt64(6);
                    status.InReplyToUserID = dr.GetInt64(7);
                    status.Favorited = dr.GetBoolean(8);
                    status.InReplyToScreenName = dr.GetString(9);
                    status.m_recipientid = dr.GetInt32(10);
                    status.m_categoryid = dr.GetInt32(11);
                    status.Name = dr.GetString(12);
                    status.ScreenName = dr.GetString(13);
                    status.m_hidden = dr.GetBoolean(14);

                    statuses.Add(status);
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                // Errors are only logged. The caller gets the statuses read before the failure,
                // possibly none, and cannot tell this from a short result.
                CustomTraceListener.ErrorLog(e.Message);
            }

            return statuses;
        }

        /// <summary>
        /// Returns every status with categoryid 0 or higher, hidden ones included since there is no
        /// hidden filter, ordered like GetAllToSort.
        /// </summary>
        public static List<MyftStatus> GetAllCategorized()
        {
            List<MyftStatus> statuses = new List<MyftStatus>();

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, createdat, id, text, source, truncated, inreplystatusid, inreplyuserid, favorited, " +
                    "inreplyscreenname, recipientid, categoryid, name, screenname, hidden from status where categoryid > -1 " +
                    "order by createdat", sqlConn);

                // Same column positions as GetAllToSort, so both readers have to change together
                // with their select lists.
                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    MyftStatus status = new MyftStatus();
                    status.m_id = dr.GetInt32(0);
                    status.CreatedAt = dr.GetString(1);
                    status.ID = dr.GetInt64(2);
                    status.Text = dr.GetString(3);
                    status.Source = dr.GetString(4);
                    status.Truncated = dr.GetBoolean(5);
                    status.InReplyToStatusID = dr.GetInt64(6);
                    status.InReplyToUserID = dr.GetInt64(7);
                    status.Favorited = dr.GetBoolean(8);
                    status.InReplyToScreenName = dr.GetString(9);
                    status.m_recipientid = dr.GetInt32(10);
                    status.m_categoryid = dr.GetInt32(11);
                    status.Name = dr.GetString(12);
                    status.ScreenName = dr.GetString(13);
                    status.m_hidden = dr.GetBoolean(14);

                    statuses.Add(status);
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
            }

            return statuses;
        }

        /// <summary>
        /// The int is concatenated into the SQL text, so id 3 gives "where categoryid=3". There is
        /// no hidden filter and no order by, so rows arrive in whatever order SQLite returns them;
        /// id -1 returns all uncategorized statuses, hidden ones included.
        /// </summary>
        public static List<MyftStatus> GetWithCategoryId(int id)
        {
            List<MyftStatus> statuses = new List<MyftStatus>();

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, createdat, id, text, source, truncated, inreplystatusid, inreplyuserid, favorited, " +
                    "inreplyscreenname, recipientid, categoryid, name, screenname, hidden from status where categoryid=" + id, sqlConn);

                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    MyftStatus status = new MyftStatus();
                    status.m_id = dr.GetInt32(0);
                    status.CreatedAt = dr.GetString(1);
                    status.ID = dr.GetInt64(2);
                    status.Text = dr.GetString(3);
                    status.Source = dr.GetString(4);
                    status.Truncated = dr.GetBoolean(5);
                    status.InReplyToStatusID = dr.GetInt64(6);
                    status.InReplyToUserID = dr.GetInt64(7);
                    status.Favorited = dr.GetBoolean(8);
                    status.InReplyToScreenName = dr.GetString(9);
                    status.m_recipientid = dr.GetInt32(10);
                    status.m_categoryid = dr.GetInt32(11);
                    status.Name = dr.GetString(12);
                    status.ScreenName = dr.GetString(13);
                    status.m_hidden = dr.GetBoolean(14);

                    statuses.Add(status);
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
            }

            return statuses;
        }
        

    }

    /// <summary>
    /// Maps MyftCategory to the category table. Its name parameter is a separate object from
    /// DBStatus's, while idParam is the one shared from DBCommon.
    /// </summary>
    public class DBCategory : DBCommon
    {
        #region parameters
        private static SQLiteParameter nameParam = new SQLiteParameter("name", DbType.String);
        private static SQLiteParameter descriptionParam = new SQLiteParameter("description", DbType.String);
        private static SQLiteParameter parentIdParam = new SQLiteParameter("parentid", DbType.Int32);
        #endregion

        /// <summary>
        /// Inserts a new row every time, with no duplicate check, and copies the new rowid into
        /// m_id; returns null only when an exception occurs.
        /// </summary>
        public static MyftCategory Create(MyftCategory category)
        {
            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("insert into category( name, description, parentid ) values (@name, @description, @parentid)", sqlConn);

                sqlCmd.Parameters.Add(nameParam);
                sqlCmd.Parameters.Add(descriptionParam);
                sqlCmd.Parameters.Add(parentIdParam);

                nameParam.Value = category.Name;
                descriptionParam.Value = category.Description;
                parentIdParam.Value = category.ParentId;

                // A plain insert affects one row, so m_id is set unless an exception was thrown
                // first.
                if (sqlCmd.ExecuteNonQuery() == 1)
                    category.m_id = GetLastInsertId(sqlConn);

                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                return null;
            }

            return category;
        }

        /// <summary>
        /// Deletes by rowid and, on success, resets m_id to -1 so that later Modify or Delete calls
        /// on this object return false. This command removes only the category row; it changes no
        /// status whose categoryid points at it and no category that lists it as parent.
        /// </summary>
        public static bool Delete(MyftCategory category)
        {
            if (category.m_id < 0)
                return false;

            bool bdone = false;

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("delete from category where rowid=@id", sqlConn);

                sqlCmd.Parameters.Add(idParam);

                // For example, a category with m_id 4 deletes the row with rowid 4. If that row is
                // already gone, 0 rows are affected, m_id stays 4 and the result is false.
                idParam.Value = category.m_id;
                if (sqlCmd.ExecuteNonQuery() == 1)
                {
                    category.m_id = -1;
                    bdone = true;
                }

                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                return false;
            }

            return bdone;
        }

        /// <summary>
        /// Rewrites name, description and parentid of the row with this rowid. Returns false for
        /// m_id -1 or when no row matched.
        /// </summary>
        public static bool Modify(MyftCategory category)
        {
            if (category.m_id < 0)
                return false;

            bool bdone = false;

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("update category set name=@name, description=@description, parentid=@parentid " +
                    "where rowid=@id" , sqlConn);

                sqlCmd.Parameters.Add(nameParam);
                sqlCmd.Parameters.Add(descriptionParam);
                sqlCmd.Parameters.Add(parentIdParam);
                sqlCmd.Parameters.Add(idParam);

                nameParam.Value = category.Name;
                descriptionParam.Value = category.Description;
                parentIdParam.Value = category.ParentId;
                idParam.Value = category.m_id;

                if (sqlCmd.ExecuteNonQuery() == 1)
                    bdone = true;

                sqlConn.Close();

            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                return false;
            }

            return bdone;
        }

        /// <summary>
        /// Reads every category with no ordering; on error it returns those read so far.
        /// </summary>
        public static List<MyftCategory> Get()
        {
            List<MyftCategory> categories = new List<MyftCategory>();

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, name, description, parentid from category", sqlConn);

                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    MyftCategory category = new MyftCategory();
                    // Columns are read by position: 0 is rowid, 1 name, 2 description and 3
                    // parentid.
                    category.m_id = dr.GetInt32(0);
                    category.Name = dr.GetString(1);
                    category.Description = dr.GetString(2);
                    category.ParentId = dr.GetInt32(3);
                    
                    categories.Add(category);
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
            }

            return categories;
        }

        /// <summary>
        /// Looks up the category whose rowid equals the argument, so passing a category's ParentId
        /// yields its parent. Returns null when no row matches, as for -1; rowid is unique, so the
        /// loop fills at most one object.
        /// </summary>
        public static MyftCategory GetFromParentId(int parentid)
        {
            MyftCategory category = null;

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                // The int is written into the SQL text, so 5 gives "where rowid=5".
                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, name, description, parentid from category where rowid=" + parentid, sqlConn);

                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    category = new MyftCategory();
                    category.m_id = dr.GetInt32(0);
                    category.Name = dr.GetString(1);
                    category.Description = dr.GetString(2);
                    category.ParentId = dr.GetInt32(3);
                    
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
            }

            return category;
        }

        /// <summary>
        /// Lists the categories whose parentid equals the argument, that is, the children of that
        /// category. Passing -1, the default ParentId, gives the categories created without a
        /// parent.
        /// </summary>
        public static List<MyftCategory> GetWithParentId(int parentid)
        {
            List<MyftCategory> categories = new List<MyftCategory>();

            try
            {
                SQLiteConnection sqlConn = new SQLiteConnection(m_connexionString);

                sqlConn.Open();

                SQLiteCommand sqlCmd = new SQLiteCommand("select rowid, name, description, parentid from category where parentid=" + parentid, sqlConn);

                SQLiteDataReader dr = sqlCmd.ExecuteReader();

                while (dr.Read())
                {
                    MyftCategory category = new MyftCategory();
                    category.m_id = dr.GetInt32(0);
                    category.Name = dr.GetString(1);
                    category.Description = dr.GetString(2);
                    category.ParentId = dr.GetInt32(3);
                    
                    categories.Add(category);
                }
                dr.Close();
                sqlConn.Close();
            }
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
            }

            return categories;
        }
    }
}
