/*
 * Applies the schema script to the database, then runs the main form on an STA thread, which
 * WinForms drag and drop needs.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace MyftApp
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            // The schema goes first because the form's constructor reads the database.
            CreateDatabase();
            Application.Run(new Main());
        }

        /// <summary>
        /// Applies myft.sql, shipped beside the program, to myft.db in the working directory.
        /// </summary>
        public static void CreateDatabase()
        {
            SQLiteConnection sqlConn = new SQLiteConnection("Data Source=myft.db");
            sqlConn.Open();
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "myft.sql"));
            new SQLiteCommand(schema, sqlConn).ExecuteNonQuery();
            sqlConn.Close();
        }
    }
}
