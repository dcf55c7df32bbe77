/*
 * Fetches a recipient's favorites page by page and stores each status, counting fetched and newly
 * stored items. It finds or creates the recipient through DBRecipient, starts from its stored
 * sinceid, and asks for pages of 200, at most m_maxRequestNumber times with a pause between
 * requests. An empty page ends the loop early. The client's error code then decides whether the
 * new sinceid and check time are written back.
 */
namespace MyftCore
{
  using System;
  using System.Collections.Generic;

  public class Engine
  {
    /// <summary>
    /// Milliseconds passed to Thread.Sleep, so 1000 waits one second between pages.
    /// </summary>
    public int m_delayBetweenRequest = 1 * 1000;
    public int m_maxRequestNumber = 100;
    public int m_stats_new = 0;
    public int m_stats_total = 0;
    public int m_error = 0;

    public void GetAllNewFavorites(string name)
    {
      MyftClient client = new MyftClient();

      MyftRecipient recipient = null;
      List<MyftRecipient> listOfRecipients = DBRecipient.GetWithName(name);
      // A failed lookup or insert ends the run with -1, as the client reports its other failures.
      if (listOfRecipients == null)
      {
        m_error = -1;
        return;
      }
      if (listOfRecipients.Count == 0)
      {
        CustomTraceListener.DebugLog("New recipient: {0}", name);
        recipient = new MyftRecipient();
        recipient.m_name = name;
        if (DBRecipient.Create(recipient) == null)
        {
          m_error = -1;
          return;
        }
      }
      else
      {
        CustomTraceListener.DebugLog("Existing recipient: {0}", name);
        recipient = listOfRecipients[0];
      }

      // Only the first status that DBStatus.Create stores becomes the new sinceid; later statuses
      // and pages in the same run never move it.
      bool b_first = true;
      MyftFavorites fav = new MyftFavorites(name);
      fav.m_count = 200;
      fav.m_page = 1;
      fav.m_sinceid = recipient.m_sinceid;

      for (int i = 0; i < this.m_maxRequestNumber; i++)
      {
        string url = fav.ToUri();
        CustomTraceListener.DebugLog("Url: {0}", url);
        List<MyftStatus> favs = client.GetFavorites(url);

        if (favs.Count == 0)
        {
          break;
        }

        m_stats_total += favs.Count;

        foreach (MyftStatus status in favs)
        {
          status.m_recipientid = recipient.m_id;
          MyftStatus st = DBStatus.Create(status);
          if (st != null)
          {
            // A status returned with id -1 is not counted as new, though it can still set the
            // sinceid.
            if (st.m_id != -1)
            {
              ++m_stats_new;
            }
            if (b_first)
            {
              recipient.m_sinceid = status.ID;
              b_first = false;
            }
          }
        }
        // The sinceid in the request stays at the old value, so each pass asks for the next page
        // above the same marker.
        ++fav.m_page;

        System.Threading.Thread.Sleep(m_delayBetweenRequest);
      }

      // sinceid and last check are saved only when the client's code is no error by IsError, so a
      // failed run is retried from the old marker.
      m_error = client.m_error;
      if (!IsError())
      {
        recipient.m_lastCheck = DateTime.Now;
        DBRecipient.Modify(recipient);
      }
    }

    /// <summary>
    /// Codes 0 and 200 to 299 count as success; for example, 404 or -1 counts as an error.
    /// </summary>
    public bool IsError()
    {
      if (this.m_error == 0) return false;
      if (this.m_error >= 200 && this.m_error <= 299) return false;
      return true;
    }
  }
}
