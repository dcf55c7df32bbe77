/*
 * Reads and writes rows of the SQLite recipient table. Create inserts a row and copies the new
 * rowid back onto the object, Modify rewrites a row by rowid, and GetWithName returns every row
 * with a given name. Each call opens its own connection from DBCommon's connection string, logs
 * any exception and returns null or false. The last check time is stored as DateTime ticks and
 * rebuilt from them on read.
 */
namespace MyftCore
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SQLite;

  public class DBRecipient : DBCommon
  {
    /// <summary>
    /// These three parameters are shared static objects used by both Create and Modify; their
    /// values are assigned on each call, after being added to the command and before it runs.
    /// </summary>
    private static SQLiteParameter nameParam = new SQLiteParameter("name", DbType.String);
    private static SQLiteParameter sinceidParam = new SQLiteParameter("sinceid", DbType.Int64);
    private static SQLiteParameter lastCheckParam = new SQLiteParameter("last_check", DbType.Int64);

    public static MyftRecipient Create(MyftRecipient recipient)
    {
      try
      {
        SQLiteConnection conn = new SQLiteConnection(DBCommon.m_connexionString);
        conn.Open();

        SQLiteCommand cmd = new SQLiteCommand(@"insert into recipient( name, sinceid, last_check ) values ( @name, @sinceid, @last_check)", conn);
        cmd.Parameters.Add(nameParam);
        cmd.Parameters.Add(sinceidParam);
        cmd.Parameters.Add(lastCheckParam);

        nameParam.Value = recipient.m_name;
        sinceidParam.Value = recipient.m_sinceid;
        lastCheckParam.Value = recipient.m_lastCheck.Ticks;

        // The rowid is copied only when exactly one row was inserted; otherwise m_id keeps its old
        // value and the object is still returned.
        if (cmd.ExecuteNonQuery() == 1)
        {
          recipient.m_id = DBCommon.GetLastInsertId(conn);
        }

        conn.Close();
      }
      catch (Exception ex)
      {
        CustomTraceListener.ErrorLog(ex.Message);
        return null;
      }
      return recipient;
    }

    public static bool Modify(MyftRecipient recipient)
    {
      // A negative id marks a recipient that was never stored, so no update is attempted.
      if (recipient.m_id < 0)
      {
        return false;
      }
      
      bool result = false;
      try
      {
        SQLiteConnection conn = new SQLiteConnection(DBCommon.m_connexionString);
        conn.Open();

        SQLiteCommand cmd = new SQLiteCommand(@"update recipient set name=@name, sinceid=@sinceid, last_check=@last_check where rowid=@id", conn);
        cmd.Parameters.Add(nameParam);
        cmd.Parameters.Add(sinceidParam);
        cmd.Parameters.Add(lastCheckParam);
        cmd.Parameters.Add(DBCommon.idParam);

        nameParam.Value = recipient.m_name;
        sinceidParam.Value = recipient.m_sinceid;
        lastCheckParam.Value = recipient.m_lastCheck.Ticks;
        DBCommon.idParam.Value = recipient.m_id;

        if (cmd.ExecuteNonQuery() == 1)
        {
          result = true;
        }

        conn.Close();
      }
      catch (Exception ex)
      {
        CustomTraceListener.ErrorLog(ex.Message);
        return false;
      }
      return result;
    }

    public static List<MyftRecipient> GetWithName(string name)
    {
      List<MyftRecipient> listRecipient = new List<MyftRecipient>();
      try
      {
        SQLiteConnection conn = new SQLiteConnection(DBCommon.m_connexionString);
        conn.Open();

        SQLiteCommand cmd = new SQLiteCommand("select rowid, name, sinceid, last_check from recipient where name=@name", conn);
        // A null name is sent as an empty string, which matches only rows whose name is empty.
        cmd.Parameters.AddWithValue("@name", name ?? string.Empty);
        SQLiteDataReader rd = cmd.ExecuteReader();
        while (rd.Read())
        {
          MyftRecipient r = new MyftRecipient();
          r.m_id = rd.GetInt32(0);
          r.m_name = rd.GetString(1);
          r.m_sinceid = rd.GetInt64(2);
          // Ticks turn back into the stored time, so a stored 0 gives DateTime.MinValue.
          r.m_lastCheck = new DateTime(rd.GetInt64(3));
          listRecipient.Add(r);
        }
        rd.Close();
        conn.Close();
      }
      catch (Exception ex)
      {
        CustomTraceListener.ErrorLog(ex.Message);
        // Null on failure lets callers tell a database error apart from an empty list when no row
        // matches.
        return null;
      }
      return listRecipient;
    }
  }
}
