/*
 * Holds one status. MyftClient.HandleStatus fills it from XML through the long constructor; the
 * DBStatus readers fill it from a status row, and DBStatus also writes every field back.
 */
using System;

namespace MyftCore
{
	/// <summary>
	/// Summary description for Status.
	/// </summary>
	public class MyftStatus
	{
        public string   CreatedAt;
        public long     ID;
        public String   Text;
        public String   Source;
        public bool     Truncated;

        public long     InReplyToStatusID;
        public long     InReplyToUserID;
        public bool     Favorited;
        public String   InReplyToScreenName;
        public String   Name;
        public String   ScreenName;

        /// <summary>
        /// Only the database side sets these fields; the XML constructor leaves them at their
        /// defaults. m_id is the rowid, -1 until stored, and categoryid -1 with m_hidden false is
        /// what GetAllToSort selects.
        /// </summary>
        public bool     m_hidden;
        public int      m_id = -1;
        public int      m_recipientid = -1;
        public int      m_categoryid = -1;

        public MyftStatus() { }

		public MyftStatus(string createdAt,
            long id,
            String txt,
            String src,
            bool truncated,
            long inReplyToStatusID,
			long inReplyToUserID,
            bool fav,
            String inReplyToScreenName,
            String name,
            String screenname)
        {
            CreatedAt = createdAt;
            ID = id;
            Text = txt;
            Source = src;
            Truncated = truncated;
            InReplyToStatusID = inReplyToStatusID;
			InReplyToUserID = inReplyToUserID;
            Favorited = fav;
            InReplyToScreenName = inReplyToScreenName;
            Name = name;
            ScreenName = screenname;
        }
	}
}
