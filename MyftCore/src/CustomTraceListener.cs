namespace MyftCore
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Text;

  /// <summary>
  /// Trace listener that puts a timestamp before each line and serialises writes with one lock for
  /// all instances. The static helpers filter messages through the AppSwitch level.
  /// </summary>
  public class CustomTraceListener : TextWriterTraceListener
  {
    /// <summary>
    /// The level is read from the "AppSwitch" setting in the config file. Messages above that level
    /// are dropped before they are formatted.
    /// </summary>
    public static TraceSwitch appSwitch = new TraceSwitch("AppSwitch", "Myft");

    /// <summary>
    /// The lock is static, so all listener instances share it and their lines never interleave.
    /// </summary>
    private static object write_section = new object();

    public CustomTraceListener()
      : base()
    {
    }

    public CustomTraceListener(Stream stream)
      : base(stream)
    {
    }

    public CustomTraceListener(string filename, string name)
      : base(filename, name)
    {
      this.SetLogFile(filename);
    }

    public CustomTraceListener(string filename)
      : base(filename)
    {
      this.SetLogFile(filename);
    }

    public CustomTraceListener(TextWriter writer, string name)
      : base(writer, name)
    {
    }

    public CustomTraceListener(TextWriter writer)
      : base(writer)
    {
    }

    // This poperty is made read-only so that consumers can't overwrite
    // the log file and break GetFirstLogFile's functionality.
    public FileInfo LogFile
    {
      get { return this.logFile; }
    }

    private void SetLogFile(string filename)
    {
      this.logFile = GetLogFileFromFilename(filename);
    }

    /// <summary>
    /// Looks in three places in turn: the path as given, then the current working directory, then
    /// the executing assembly's directory. Returns null if the file exists in none of them or the
    /// name is empty.
    /// </summary>
    private static FileInfo GetLogFileFromFilename(string filename)
    {
      if (!string.IsNullOrEmpty(filename))
      {
        FileInfo file = new FileInfo(filename);
        if (!file.Exists)
        {
          // See if the file is in the current working directory
          file = new FileInfo(Path.Combine(Environment.CurrentDirectory, filename));
          if (!file.Exists)
          {
            // See if the file is in the executing assembly's directory
            FileInfo assembly = new FileInfo(Assembly.GetExecutingAssembly().Location);
            file = new FileInfo(Path.Combine(assembly.DirectoryName, filename));
            if (!file.Exists)
            {
              file = null;
            }
          }
        }

        return file;
      }

      return null;
    }

    /// <summary>
    /// Returns the LogFile of the first registered CustomTraceListener. This can be null when the
    /// file did not exist at construction or the listener was built from a stream or writer.
    /// </summary>
    public static FileInfo GetFirstLogFile()
    {
      if (Trace.Listeners != null)
      {
        foreach (TraceListener listener in Trace.Listeners)
        {
          if (listener is CustomTraceListener)
          {
            return ((CustomTraceListener)listener).LogFile;
          }
        }
      }

      return null;
    }

    public override void Write(string message)
    {
      lock (write_section)
      {
        // The timestamp uses the current culture's date format, so the log text differs between
        // locales.
        base.Write(this.getPreambleMessage() + message);
      }
    }

    public override void WriteLine(string message)
    {
      lock (write_section)
      {
        base.WriteLine(this.getPreambleMessage() + message);
      }
    }

    private string getPreambleMessage()
    {
      return DateTime.Now.ToString() + ": ";
    }

    /// <summary>
    /// Logs a Debug level msg to the Trace.
    /// </summary>
    /// <param name="format">A String containing zero or more format items.</param>
    /// <param name="args">0 or more items to format.</param>
    public static void DebugLog(string format, params object[] args)
    {
      CustomTraceListener.TraceLog(TraceLevel.Verbose, format, args);
    }

    /// <summary>
    /// Logs a Debug level msg to the Trace.
    /// </summary>
    /// <param name="text">The test to write.</param>
    public static void DebugLog(string text)
    {
      CustomTraceListener.TraceLog(TraceLevel.Verbose, "{0}", text);
    }

    /// <summary>
    /// Logs an Info level msg to the Trace.
    /// </summary>
    /// <param name="format">A String containing zero or more format items.</param>
    /// <param name="args">0 or more items to format.</param>
    public static void InfoLog(string format, params object[] args)
    {
      CustomTraceListener.TraceLog(TraceLevel.Info, format, args);
    }

    /// <summary>
    /// Logs an Info level msg to the Trace.
    /// </summary>
    /// <param name="text">The test to write.</param>
    public static void InfoLog(string text)
    {
      CustomTraceListener.TraceLog(TraceLevel.Info, "{0}", text);
    }

    /// <summary>
    /// Logs a Warning level msg to the Trace.
    /// </summary>
    /// <param name="format">A String containing zero or more format items.</param>
    /// <param name="args">0 or more items to format.</param>
    public static void WarningLog(string format, params object[] args)
    {
      CustomTraceListener.TraceLog(TraceLevel.Warning, format, args);
    }

    /// <summary>
    /// Logs a Warning level msg to the Trace.
    /// </summary>
    /// <param name="text">The test to write.</param>
    public static void WarningLog(string text)
    {
      CustomTraceListener.TraceLog(TraceLevel.Warning, "{0}", text);
    }

    /// <summary>
    /// Logs an Error level msg to the Trace.
    /// </summary>
    /// <param name="format">A String containing zero or more format items.</param>
    /// <param name="args">0 or more items to format.</param>
    public static void ErrorLog(string format, params object[] args)
    {
      CustomTraceListener.TraceLog(TraceLevel.Error, format, args);
    }

    /// <summary>
    /// Logs an Error level msg to the Trace.
    /// </summary>
    /// <param name="text">The test to write.</param>
    public static void ErrorLog(string text)
    {
      CustomTraceListener.TraceLog(TraceLevel.Error, "{0}", text);
    }

    /// <summary>
    /// Logs an exception using the Error level.  All inner exceptions will be written as well as the stack trace.
    /// </summary>
    /// <param name="x">The exception to be logged.</param>
    public static void ExceptionLog(Exception x)
    {
      CustomTraceListener.ExceptionLog(x, null);
    }

    /// <summary>
    /// Logs an exception using the Error level.  All inner exceptions will be written as well as the stack trace.
    /// </summary>
    /// <param name="x">The exception to be logged.</param>
    /// <param name="format">A String containing zero or more format items.</param>
    /// <param name="args">0 or more items to format.</param>
    public static void ExceptionLog(Exception x, string format, params object[] args)
    {
      if (CustomTraceListener.appSwitch.Level >= TraceLevel.Error)
      {
        StringBuilder message = new StringBuilder(256);
        // The stack trace is taken before the loop below moves x to inner exceptions, so it stays
        // the outermost one.
        string stackTrace = x.StackTrace;

        if (format != null)
        {
          // With a null format the message starts with ". Exception:".
          message.AppendFormat(format, args);
        }

        message.AppendFormat(". Exception: {0}", x.Message);
        while (x.InnerException != null)
        {
          x = x.InnerException;
          message.AppendFormat(". InnerException: {0}", x.Message);
        }

        message.AppendFormat(". Stack Trace: {0}", stackTrace);
        // This writes straight to Trace and skips the "Error: " level prefix that TraceLog adds.
        Trace.WriteLine(message);
      }
    }

    // All the public log methods call this so we keep the same format
    private static void TraceLog(TraceLevel level, string format, params object[] args)
    {
      // Use >= instead of calling Enum.CompareTo
      if (CustomTraceListener.appSwitch.Level >= level)
      {
        StringBuilder message = new StringBuilder(256);
        // Level
        message.AppendFormat("{0}: ", level.ToString());
        // Format
        message.AppendFormat(format, args);
        Trace.WriteLine(message.ToString());
      }
    }

    public static bool IsDebugLevel
    {
      get { return CustomTraceListener.appSwitch.Level >= TraceLevel.Verbose; }
    }

    public static bool IsInfoLevel
    {
      get { return CustomTraceListener.appSwitch.Level >= TraceLevel.Info; }
    }

    public static bool IsWarningLevel
    {
      get { return CustomTraceListener.appSwitch.Level >= TraceLevel.Warning; }
    }

    public static bool IsErrorLevel
    {
      get { return CustomTraceListener.appSwitch.Level >= TraceLevel.Error; }
    }

    private FileInfo logFile;
  }
}
