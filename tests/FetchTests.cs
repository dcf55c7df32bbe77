/*
 * Runs the favourites fetch against a local HTTP server on a loopback port, which is reached
 * through the default web proxy, and checks the counts and stored state that result. WriteFeed
 * rewrites the file handed to the server, and Fetch runs one engine pass. The single test calls
 * them in order, so each pass sees the database left by the one before.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyftCore;
using Xunit;

namespace MyftTests
{
    public class FetchTests : DatabaseTest
    {
        /// <summary>
        /// A data file for the feed stand-in: alice's favourites with ids 1 to count.
        /// </summary>
        private static void WriteFeed(int count)
        {
            StringBuilder data = new StringBuilder("<users><favorites id=\"alice\">");
            // Ids start at 1, so WriteFeed(3) yields posts 1, 2 and 3; the id also fills the day
            // after a fixed zero.
            for (int id = 1; id <= count; id++)
                data.AppendFormat("<status><created_at>Tue Apr 0{0} 10:00:00 +0000 2009</created_at><id>{0}</id><text>post {0}</text>" +
                    "<user><name>Bob</name><screen_name>bob</screen_name></user></status>", id);
            File.WriteAllText("feed.xml", data.Append("</favorites></users>").ToString());
        }

        private static Engine Fetch(string name)
        {
            Engine engine = new Engine();
            // A zero delay keeps each pass from waiting between requests.
            engine.m_delayBetweenRequest = 0;
            engine.GetAllNewFavorites(name);
            return engine;
        }

        [Fact]
        public void GetAllNewFavorites_StoresOnlyNewPostsAndReportsAnUnknownUser()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread server = new Thread(() => FeedServer.Program.Serve(listener, "feed.xml"));
            server.IsBackground = true;
            server.Start();
            // Every WebRequest in the process goes through the listener, whatever host it names.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + listener.LocalEndpoint);
            WriteFeed(3);

            Engine engine = Fetch("alice");
            Assert.False(engine.IsError());
            Assert.Equal(3, engine.m_stats_new);
            Assert.Equal(3, engine.m_stats_total);
            Assert.Equal(3, Assert.Single(DBRecipient.GetWithName("alice")).m_sinceid);

            // With alice's sinceid now 3, only post 4 counts as new, leaving four stored statuses.
            WriteFeed(4);
            engine = Fetch("alice");
            Assert.Equal(1, engine.m_stats_new);
            Assert.Equal(1, engine.m_stats_total);
            Assert.Equal(4, DBStatus.GetAllToSort().Count);
            Assert.Equal(4, DBRecipient.GetWithName("alice")[0].m_sinceid);

            Assert.True(Fetch("nobody").IsError());

            // With the database file gone, the same fetch must report an error.
            File.Delete("myft.db");
            Assert.True(Fetch("alice").IsError());
        }
    }
}
