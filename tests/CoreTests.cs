/*
 * Tests the data layer, the feed URI and XML reader, and the trace listener. The database test
 * classes derive from DatabaseTest, whose constructor replaces myft.db before every test, and they
 * build rows with NewStatus and NewCategory. Every class shares myft.db and test.log in the
 * working directory, so parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using MyftCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyftTests
{
    /// <summary>
    /// Gives each test a fresh myft.db in the working directory, made from myft.sql.
    /// </summary>
    public class DatabaseTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from an empty database
        /// built by the application's own schema step.
        /// </summary>
        public DatabaseTest()
        {
            File.Delete("myft.db");
            MyftApp.Program.CreateDatabase();
        }

        public static MyftStatus NewStatus(long id, string createdAt)
        {
            // The text is "text " plus the id, which is why tree rows read text 4 in the form
            // tests. The post is to sort unless a test sets m_categoryid.
            return new MyftStatus(createdAt, id, "text " + id, "web", false, 0, 0, true, string.Empty, "Name", "screen");
        }

        public static MyftCategory NewCategory(string name, int parentId)
        {
            MyftCategory category = new MyftCategory();
            category.Name = name;
            category.Description = name + " posts";
            category.ParentId = parentId;
            // Returns what Create returns; callers use its m_id as a parent id.
            return DBCategory.Create(category);
        }
    }

    public class DBStatusTests : DatabaseTest
    {
        [Fact]
        public void Create_StoresPostAndSkipsOneWhoseFeedIdIsStored()
        {
            MyftStatus first = DBStatus.Create(NewStatus(10, "2009-04-01"));
            // Same feed id, different date: the second insert is skipped and marked with m_id -1,
            // and the stored row keeps the first date.
            MyftStatus again = DBStatus.Create(NewStatus(10, "2009-04-02"));

            Assert.True(first.m_id > 0);
            Assert.Equal(-1, again.m_id);
            MyftStatus stored = Assert.Single(DBStatus.GetAllToSort());
            Assert.Equal(first.m_id, stored.m_id);
            Assert.Equal("2009-04-01", stored.CreatedAt);
            Assert.Equal("text 10", stored.Text);
        }

        [Fact]
        public void Modify_SavesEveryColumnAndRefusesAnUnsavedPost()
        {
            MyftStatus status = NewStatus(11, "2009-04-01");
            // A post not yet created is refused with false.
            Assert.False(DBStatus.Modify(status));

            DBStatus.Create(status);
            status.Text = "changed";
            // No category 4 exists, yet Modify stores the id and GetWithCategoryId finds the post
            // by it.
            status.m_categoryid = 4;
            Assert.True(DBStatus.Modify(status));

            MyftStatus stored = Assert.Single(DBStatus.GetWithCategoryId(4));
            Assert.Equal("changed", stored.Text);
            Assert.Equal(11, stored.ID);
        }

        [Fact]
        public void Lists_SplitPostsIntoToSortFiledAndByCategory()
        {
            MyftStatus plain = DBStatus.Create(NewStatus(1, "2009-04-03"));
            MyftStatus older = DBStatus.Create(NewStatus(2, "2009-04-01"));
            MyftStatus hidden = NewStatus(3, "2009-04-02");
            hidden.m_hidden = true;
            DBStatus.Create(hidden);
            MyftStatus filed = NewStatus(4, "2009-04-04");
            filed.m_categoryid = 7;
            DBStatus.Create(filed);
            MyftStatus other = NewStatus(5, "2009-04-05");
            other.m_categoryid = 8;
            DBStatus.Create(other);

            // The to-sort list excludes hidden and filed posts and is ordered by date, so post 2
            // (the older) precedes post 1; filed posts 4 and 5 come back in the other list.
            List<MyftStatus> toSort = DBStatus.GetAllToSort();
            Assert.Equal(new long[] { 2, 1 }, toSort.ConvertAll(s => s.ID).ToArray());
            Assert.Equal(new long[] { 4, 5 }, DBStatus.GetAllCategorized().ConvertAll(s => s.ID).ToArray());
            Assert.Equal(4, Assert.Single(DBStatus.GetWithCategoryId(7)).ID);
            // No category has id -2, so the list is empty rather than null.
            Assert.Empty(DBStatus.GetWithCategoryId(-2));
        }
    }

    public class DBCategoryTests : DatabaseTest
    {
        [Fact]
        public void CreateModifyAndLookUps_BuildTheTree()
        {
            MyftCategory top = NewCategory("news", -1);
            MyftCategory child = NewCategory("tech", top.m_id);
            MyftCategory other = NewCategory("fun", -1);

            // Ids grow in creation order, and roots come back in that order too.
            Assert.True(top.m_id > 0 && child.m_id > top.m_id);
            Assert.Equal(new[] { "news", "fun" }, DBCategory.GetWithParentId(-1).ConvertAll(c => c.Name).ToArray());
            Assert.Equal("tech", Assert.Single(DBCategory.GetWithParentId(top.m_id)).Name);
            Assert.Equal(3, DBCategory.Get().Count);

            // Given the child's ParentId, GetFromParentId returns the category with that id, the
            // parent; an unknown id gives null.
            MyftCategory parent = DBCategory.GetFromParentId(child.ParentId);
            Assert.Equal("news", parent.Name);
            Assert.Equal("news posts", parent.Description);
            Assert.Null(DBCategory.GetFromParentId(99));

            child.Name = "science";
            // Changing ParentId and saving moves tech, now named science, from news to fun.
            child.ParentId = other.m_id;
            Assert.True(DBCategory.Modify(child));
            Assert.Empty(DBCategory.GetWithParentId(top.m_id));
            Assert.Equal("science", Assert.Single(DBCategory.GetWithParentId(other.m_id)).Name);
        }

        [Fact]
        public void DeleteAndModify_RefuseAnUnsavedCategory()
        {
            MyftCategory category = NewCategory("news", -1);
            int id = category.m_id;

            // Delete sets m_id to -1, after which both Delete and Modify refuse the object.
            Assert.True(DBCategory.Delete(category));
            Assert.Equal(-1, category.m_id);
            Assert.Null(DBCategory.GetFromParentId(id));
            Assert.False(DBCategory.Delete(category));
            Assert.False(DBCategory.Modify(category));
        }
    }

    public class DBRecipientTests : DatabaseTest
    {
        [Fact]
        public void CreateGetWithNameAndModify_KeepTheFetchState()
        {
            MyftRecipient recipient = new MyftRecipient();
            recipient.m_name = "alice";
            Assert.False(DBRecipient.Modify(recipient));

            DBRecipient.Create(recipient);
            // A since id beyond the 32-bit range and a time to the second must both survive the
            // round trip.
            recipient.m_sinceid = 1234567890123;
            recipient.m_lastCheck = new DateTime(2009, 4, 7, 22, 52, 51);
            Assert.True(DBRecipient.Modify(recipient));

            MyftRecipient stored = Assert.Single(DBRecipient.GetWithName("alice"));
            Assert.Equal(recipient.m_id, stored.m_id);
            Assert.Equal(1234567890123, stored.m_sinceid);
            Assert.Equal(recipient.m_lastCheck, stored.m_lastCheck);
            Assert.Empty(DBRecipient.GetWithName("bob"));
            // A null name matches no recipient instead of throwing.
            Assert.Empty(DBRecipient.GetWithName(null));
        }
    }

    public class FeedTests
    {
        [Fact]
        public void ToUri_LeavesOutTheSinceIdAtMinusOne()
        {
            MyftFavorites fav = new MyftFavorites("bob");
            // With m_sinceid at its default of -1, the since_id parameter is left out; the flag
            // prints as True, the default text of a bool.
            Assert.Equal("http://api.twitter.com/1/favorites.xml?id=bob&page=1&include_entities=True&count=20", fav.ToUri());

            fav.m_sinceid = 0;
            fav.m_page = 2;
            // 0 counts as a real since id and is sent.
            Assert.EndsWith("?id=bob&since_id=0&page=2&include_entities=True&count=20", fav.ToUri());
        }

        [Fact]
        public void HandleStatus_ReadsEachStatusOfTheFeed()
        {
            XmlDocument doc = new XmlDocument();
            // The text is escaped twice: XML parsing leaves &lt;b&gt;, and HandleStatus decodes
            // that to <b>. The second status lacks most elements, to test the defaults.
            doc.LoadXml("<statuses type=\"array\"><status><created_at>Tue Apr 07 22:52:51 +0000 2009</created_at>" +
                "<id>1472669360</id><text>a &amp;lt;b&amp;gt; c</text><source>web</source><truncated>false</truncated>" +
                "<in_reply_to_status_id></in_reply_to_status_id><in_reply_to_user_id>7</in_reply_to_user_id>" +
                "<favorited>true</favorited><in_reply_to_screen_name>carol</in_reply_to_screen_name>" +
                "<user><name>Bob B</name><screen_name>bob</screen_name></user></status>" +
                "<status><created_at>x</created_at><id>2</id><user /></status></statuses>");

            List<MyftStatus> statuses = new MyftClient().HandleStatus(doc);

            Assert.Equal(2, statuses.Count);
            MyftStatus status = statuses[0];
            Assert.Equal("Tue Apr 07 22:52:51 +0000 2009", status.CreatedAt);
            Assert.Equal(1472669360, status.ID);
            Assert.Equal("a <b> c", status.Text);
            Assert.False(status.Truncated);
            Assert.True(status.Favorited);
            // An empty in_reply_to_status_id reads as 0.
            Assert.Equal(0, status.InReplyToStatusID);
            Assert.Equal(7, status.InReplyToUserID);
            Assert.Equal("Bob B", status.Name);
            Assert.Equal("bob", status.ScreenName);
            Assert.Equal(string.Empty, statuses[1].Text);
            Assert.False(statuses[1].Favorited);
            // A null document gives an empty list.
            Assert.Empty(new MyftClient().HandleStatus((XmlDocument)null));
        }
    }

    public class TraceTests
    {
        [Fact]
        public void Listener_DropsMessagesAboveTheSwitchLevelAndStampsEachLine()
        {
            File.WriteAllText("test.log", string.Empty);
            CustomTraceListener listener = new CustomTraceListener("test.log", "test");
            // appSwitch is static and shared by every listener, so its level is saved here and
            // restored in finally.
            TraceLevel level = CustomTraceListener.appSwitch.Level;
            Trace.Listeners.Add(listener);
            try
            {
                CustomTraceListener.appSwitch.Level = TraceLevel.Warning;
                Assert.Equal(Path.GetFullPath("test.log"), CustomTraceListener.GetFirstLogFile().FullName);
                Assert.True(CustomTraceListener.IsErrorLevel && CustomTraceListener.IsWarningLevel);
                Assert.False(CustomTraceListener.IsInfoLevel || CustomTraceListener.IsDebugLevel);

                CustomTraceListener.DebugLog("dropped {0}", 1);
                CustomTraceListener.InfoLog("dropped");
                CustomTraceListener.WarningLog("kept {0}", 2);
                // Braces with no arguments stay literal, so such a message is not passed through
                // string formatting.
                CustomTraceListener.ErrorLog("no such column: {id}");
                CustomTraceListener.ExceptionLog(new Exception("outer", new Exception("inner")), "failed {0}", 3);
            }
            finally
            {
                CustomTraceListener.appSwitch.Level = level;
                Trace.Listeners.Remove(listener);
                // The listener is removed and closed before the file is read, so its output is in
                // the file by then.
                listener.Close();
            }

            string[] lines = File.ReadAllLines("test.log");
            // At Warning level the debug and info messages are dropped, leaving the warning, error
            // and exception lines.
            Assert.Equal(3, lines.Length);
            int split = lines[0].IndexOf(": Warning: ");
            // 11 is the length of ": Warning: ", so what follows is the message alone; what
            // precedes must parse as a date and time, or DateTime.Parse throws and the test fails.
            Assert.Equal("kept 2", lines[0].Substring(split + 11));
            DateTime.Parse(lines[0].Substring(0, split));
            Assert.EndsWith(": Error: no such column: {id}", lines[1]);
            // The exception line holds the formatted message, then the outer and inner messages,
            // then the stack trace.
            Assert.Contains(": failed 3. Exception: outer. InnerException: inner. Stack Trace: ", lines[2]);
        }
    }
}
