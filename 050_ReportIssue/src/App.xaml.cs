using System;
using System.Net;
using System.Windows;

namespace ReportIssue
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs instead of a StartupUri: the window is built here only after the details file has
        /// been read, so its constructor gets the parsed text.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            // enable TLS 1.1, 1.2 and 1.3
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // bat file behavior - passing the path to the file containing exception message and details 
            string detailText = "";
            if (e.Args.Length != 0)
            {
                string detailTextPathname = e.Args[0];
                try
                {
                    detailText = System.IO.File.ReadAllText(detailTextPathname);
                    // The details file is deleted right after reading, so it is consumed once. If
                    // the read succeeds but the delete fails, detailText is still used.
                    System.IO.File.Delete(detailTextPathname);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error reading detail text file: " + detailTextPathname, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // parse exception message and details 
            string message = "";
            string subject = "";
            string detail = "";
            if (detailText.Length > 0)
            {
                // SUBJECT: line
                // MESSAGE: paragraph
                // ERROR_DETAIL: multiple lines
                string subjectHeader = "SUBJECT:";
                string messageHeader = "MESSAGE:";
                string detailHeader = "ERROR_DETAIL:";
                string validInp = detailText;
                int subjectIndex = validInp.IndexOf(subjectHeader);
                if (subjectIndex >= 0)
                {
                    // The +1 skips the one character after the header, e.g. "SUBJECT: Crash"
                    // yields "Crash". The headers must appear in the order SUBJECT, MESSAGE,
                    // ERROR_DETAIL. Otherwise a section may come out empty or hold the text of
                    // another.
                    subjectIndex = Math.Min(subjectIndex + subjectHeader.Length + 1, validInp.Length);
                    int messageIndex = validInp.IndexOf(messageHeader);
                    int detailIndex = validInp.IndexOf(detailHeader);
                    if (messageIndex > 0)
                    {
                        // The length stops one character before "MESSAGE:", which drops the
                        // separator that ends the subject line.
                        subject = validInp.Substring(subjectIndex, Math.Max(0, messageIndex - subjectIndex - 1));
                        messageIndex = Math.Min(messageIndex + messageHeader.Length + 1, validInp.Length);
                        if (detailIndex < 0)
                        {
                            message = validInp.Substring(messageIndex);
                        }
                        else
                        {
                            message = validInp.Substring(messageIndex, Math.Max(0, detailIndex - messageIndex - 1));
                            detailIndex = Math.Min(detailIndex + detailHeader.Length + 1, validInp.Length);
                            detail = validInp.Substring(detailIndex);
                        }
                    }
                }

                // remove part of subject starting with newline and limit subject length to 100 characters
                int n = subject.IndexOf("\n");
                // n > 0 keeps a subject that begins with a newline whole. "Crash\r\nmore" becomes
                // "Crash\r" here and then "Crash " below.
                if (n > 0)
                    subject = subject.Substring(0, n);
                subject = subject.Replace('\r', ' ');
                // A longer subject is cut to 100 characters plus "...", 103 in all.
                if (subject.Length > 100)
                    subject = subject.Substring(0, 100) + "...";
            }

            // create main window
            MainWindow wnd = new MainWindow(subject, message, detail);
            wnd.Show();
        }
    }
}
