/*
 * Fetches an XML document over HTTP and turns each status element in it into a MyftStatus.
 * GetFavorites chains GetResponse and HandleStatus(XmlDocument), which calls HandleStatus(XmlNode)
 * for each element; that overload reads child elements through the Handle helpers, which supply
 * defaults. GetResponse does not throw: it records the outcome in m_error and returns null on
 * failure, and HandleStatus turns null into an empty list. Callers must therefore check m_error to
 * tell a failed request from an empty result.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace MyftCore
{
    /// <summary>
	/// Summary description for Client.
	/// </summary>
	public class MyftClient
	{
		/// <summary>
		/// Outcome of the last GetResponse call: reset to 0, then set to the HTTP code from a
		/// Status header, to a WebExceptionStatus cast to int, or to -1 for any other error.
		/// </summary>
		public int m_error;

        public List<MyftStatus> GetFavorites(string uri)
        {
            XmlDocument doc = GetResponse(uri, null, null, false);
            return HandleStatus(doc);
        }

        #region handlers
        private bool HandleBool(XmlNode txt)
        {
            // Any text except a case-insensitive "false" is true, empty text included; only a
            // missing element gives false.
            if (txt != null && txt.InnerText.ToLower() != "false")
                return true;
            else
                return false;
        }

        private long HandleNumber(XmlNode txt)
        {
            // A missing or empty element gives 0; non-numeric text makes long.Parse throw, and
            // HandleStatus does not catch that.
            if (txt != null && txt.InnerText != string.Empty)
                return long.Parse(txt.InnerText);
            else
                return 0;
        }

        private string HandleText(XmlNode txt)
        {
            // InnerText is already entity-decoded, so this removes a second layer: source text
            // &amp;lt;b&amp;gt; arrives as &lt;b&gt; and becomes <b>.
            if(txt != null)
                return txt.InnerText.Replace("&lt;", "<").Replace("&gt;", ">");
            else
                return string.Empty;
        }

		public MyftUser HandleUser(XmlNode user)
		{
			return new MyftUser(HandleText(user["name"]),
				HandleText(user["screen_name"]));
		}

        public MyftStatus HandleStatus(XmlNode status)
        {
            MyftUser us = HandleUser(status["user"]);
            // created_at and the user element are required here, so a status missing either throws
            // instead of getting a default.
            return new MyftStatus(status["created_at"].InnerText,
                HandleNumber(status["id"]),
                HandleText(status["text"]),
                HandleText(status["source"]),
                HandleBool(status["truncated"]),
                HandleNumber(status["in_reply_to_status_id"]),
                HandleNumber(status["in_reply_to_user_id"]),
                HandleBool(status["favorited"]),
                HandleText(status["in_reply_to_screen_name"]),
                us.Name,
                us.ScreenName);
        }

        public List<MyftStatus> HandleStatus(XmlDocument doc)
        {
            List<MyftStatus> listStatus = new List<MyftStatus>();

            if (doc != null)
            {
                XmlNodeList nodes = doc.GetElementsByTagName("status");

                foreach (XmlNode node in nodes)
                {
                    MyftStatus stat = HandleStatus(node);
                    listStatus.Add(stat);
                }
            }

            return listStatus;
        }

        #endregion

        public XmlDocument GetResponse(string uri, string username, string password, bool post)
		{
			m_error = 0;
			try
			{
				WebRequest request = WebRequest.Create(new Uri(uri));

				if (post)
				{
					request.Method = "POST";
				}

				if (username != null && username.Trim() != string.Empty && !string.IsNullOrEmpty(password))
				{
					request.Credentials = new NetworkCredential(username.Trim(), password);
				}

                request.Timeout = 20000;

				XmlDocument doc = new XmlDocument();

				WebResponse response = request.GetResponse();
                                                                   
				string status = response.Headers.Get("Status");
				if (!string.IsNullOrEmpty(status))
				{
					try
					{
						// For example, "200 OK" gives 200; a shorter or non-numeric value throws,
						// the exception is ignored, and m_error stays 0.
						status = status.Substring(0, 3);
                        CustomTraceListener.DebugLog("Status: {0}", status);
                        
                        m_error = Convert.ToInt32(status);
					}
					catch (Exception)
					{
					}
				}

				try
				{
					doc.Load(response.GetResponseStream());
				}
				finally
				{
					// Closing in finally frees the response even if the XML fails to parse; that
					// error then reaches the general catch and sets m_error to -1.
					response.Close();
				}
				return doc;
			}
			catch (WebException ex)
			{
				m_error = (int) ex.Status;
				return null;
			}
            catch (Exception e)
            {
                CustomTraceListener.ErrorLog(e.Message);
                m_error = -1;
                return null;
            }
		}
	}
}
