using System;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Forms;
using Asgard3.HttpQueue;

namespace Asgard3
{
    internal static class Program
    {
        /// <summary>
        /// The error handler; MainForm's closing asks whether its report was sent.
        /// </summary>
        public static ErrorHandler Handler = new ErrorHandler();

        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Handler.ThreadException;
            AppDomain.CurrentDomain.UnhandledException += Handler.UnhandledException;
            Application.Run(new MainForm(args));
        }
    }

    /// <summary>
    /// Catches the exceptions nothing else handles, shows them in the Console tab and keeps the
    /// last one as an error report; the user is asked whether to send it through HttpQueue.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// The page that takes error reports; the report travels in the query string.
        /// </summary>
        public string ReportUrl = "http://www.botmaker.example/errorreport.php";

        /// <summary>
        /// The last error report; Processed turns true once it has been sent.
        /// </summary>
        public HttpItemErrorReport Error { get; set; }

        public void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Report(e.Exception);
        }

        public void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Report(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Keeps the report, writes it to the Console tab and, when the user agrees, sends it.
        /// </summary>
        public void Report(Exception ex)
        {
            if (ex == null) return;
            Error = new HttpItemErrorReport(ReportUrl + "?version=" + Uri.EscapeDataString(Core.Functions.BotVersion) +
                                            "&error=" + Uri.EscapeDataString(ex.ToString()));
            try
            {
                Classes.BotCore.Main?.AddText(Classes.BotCore.Main.ConsoleRTF, System.Drawing.Color.Red, "Error: " + ex);
            }
            catch
            {
            }
            if (MessageBox.Show("Asgard3 ran into an error:\n" + ex.Message + "\n\nSend an error report?", "Error",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                Send();
            }
        }

        public void Send()
        {
            if (Error != null && !Error.Processed) HttpQueue.HttpQueue.Process(Error);
        }
    }
}
