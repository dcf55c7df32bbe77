// Stand-in for the favourites feed that MyftFavorites names, which cannot be reached from here. It
// answers GET /1/favorites.xml, in the path form and in the absolute form a proxy receives, from
// the statuses of a local data file: no answer is canned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace FeedServer
{
    public class Program
    {
        /// <summary>
        /// mono FeedServer.exe DATA.xml [port]; bound to 127.0.0.1 only, port 8088 by default.
        /// </summary>
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 8088);
            listener.Start();
            Console.WriteLine("Feed stand-in on {0}, serving {1}", listener.LocalEndpoint, args[0]);
            Serve(listener, args[0]);
        }

        /// <summary>
        /// Answers one request a connection, for ever. The data file is read again for each request,
        /// so statuses added to it are served at once.
        /// </summary>
        public static void Serve(TcpListener listener, string dataFile)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        // "GET /1/favorites.xml?id=bob&page=1 HTTP/1.1"; the headers are not needed.
                        string[] requestLine = reader.ReadLine().Split(' ');
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }

                        string status;
                        byte[] body = Encoding.UTF8.GetBytes(Answer(dataFile, requestLine[1], out status));
                        byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 {0}\r\nStatus: {0}\r\nContent-Type: text/xml; charset=utf-8\r\n" +
                            "Content-Length: {1}\r\nConnection: close\r\n\r\n", status, body.Length));
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Request failed: {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The statuses of the user named by id whose id is above since_id, highest id first, page
        /// "page" of "count" (defaults 1 and 20); 404 for another path or an unknown user.
        /// </summary>
        private static string Answer(string dataFile, string target, out string status)
        {
            Uri uri = new Uri(new Uri("http://127.0.0.1/"), target);
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    query[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
            }

            XmlDocument data = new XmlDocument();
            data.Load(dataFile);
            XmlElement favorites = null;
            foreach (XmlElement user in data.DocumentElement.GetElementsByTagName("favorites"))
            {
                if (query.ContainsKey("id") && user.GetAttribute("id") == query["id"])
                    favorites = user;
            }
            if (uri.AbsolutePath != "/1/favorites.xml" || favorites == null)
            {
                status = "404 Not Found";
                return "<hash><error>Not found</error></hash>";
            }

            long sinceId = query.ContainsKey("since_id") ? long.Parse(query["since_id"]) : -1;
            int page = query.ContainsKey("page") ? int.Parse(query["page"]) : 1;
            int count = query.ContainsKey("count") ? int.Parse(query["count"]) : 20;

            List<XmlElement> statuses = new List<XmlElement>();
            foreach (XmlElement candidate in favorites.GetElementsByTagName("status"))
            {
                if (long.Parse(candidate["id"].InnerText) > sinceId)
                    statuses.Add(candidate);
            }
            statuses.Sort((a, b) => long.Parse(b["id"].InnerText).CompareTo(long.Parse(a["id"].InnerText)));

            StringBuilder answer = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<statuses type=\"array\">\n");
            for (int i = (page - 1) * count; i < page * count && i < statuses.Count; i++)
                answer.Append(statuses[i].OuterXml).Append('\n');
            status = "200 OK";
            return answer.Append("</statuses>\n").ToString();
        }
    }
}
