/*
 * Collects diagnostic material for an issue report and either mails it or saves it as a zip. The
 * constructor takes the subject, message and detail text and the configured list of log folders.
 * On load, the window fills its fields and starts a background worker that builds a temporary zip
 * from the detail text, selected log files and downloaded log files; when that worker completes,
 * Send and Save As are enabled. Send builds the mail on the UI thread, and a second worker
 * connects over SMTP, attaches the zip for that one send and reports the outcome; Save As copies
 * the zip and appends the text the user entered. The temporary zip is deleted when the window
 * closes.
 */
using MailKit.Net.Smtp;
using Microsoft.Win32;
using MimeKit;
using SybeTix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReportIssue
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so Send_Click relies on the window having loaded first. Its
        /// To, Subject and Body are rewritten on each send, and From is set by the send worker.
        /// </summary>
        private MimeMessage _email;
        /// <summary>
        /// Shared by the UI thread and the send worker. Attachments picked with Add Attachment stay
        /// in it across sends, while the zip is added only for the span of one send and then
        /// removed again.
        /// </summary>
        private BodyBuilder _bodyBuilder = new BodyBuilder();
        /// <summary>
        /// Stays empty until the compression worker returns the zip path; while it is empty, the
        /// send worker skips the zip attachment.
        /// </summary>
        private string _zipFileName = "";
        /// <summary>
        /// Run from Window_Loaded; its completion handler enables the Send and Save As buttons.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _backgroundWorker_CompressLogFiles = new System.ComponentModel.BackgroundWorker();
        private System.ComponentModel.BackgroundWorker _backgroundWorker_SendEmail = new System.ComponentModel.BackgroundWorker();
        private string _subject;
        private string _message;
        private string _detail;
        /// <summary>
        /// Folders to scan for logs, read from the custom configuration section when the window is
        /// constructed.
        /// </summary>
        private FoldersWithLogFiles _foldersWithLogFiles;
        /// <summary>
        /// Set by the compression worker when building the zip throws; read on the UI thread by the
        /// completion handler to show the error in the status label.
        /// </summary>
        private Exception _compressLogFilesError = null;
        /// <summary>
        /// Cleared at the start of every send attempt so that a retry after a failure does not
        /// report the old error.
        /// </summary>
        private Exception _sendEmailError = null;

        /// <summary>
        /// Stores the parsed report texts before InitializeComponent; they are copied into the
        /// controls later, in Window_Loaded.
        /// </summary>
        public MainWindow(string subject, string message, string detail)
        {
            _subject = subject;
            _message = message;
            _detail = detail;
            InitializeComponent();

            FoldersWithLogFilesConfig sectionConfig = FoldersWithLogFilesConfig.GetConfig();
            _foldersWithLogFiles = sectionConfig.FoldersWithLogFiles;

            _backgroundWorker_CompressLogFiles.DoWork += _CompressLogFiles_DoWork;
            _backgroundWorker_CompressLogFiles.RunWorkerCompleted += _CompressLogFiles_RunWorkerCompleted;

            _backgroundWorker_SendEmail.DoWork += _SendEmail_DoWork;
            _backgroundWorker_SendEmail.RunWorkerCompleted += _SendEmail_RunWorkerCompleted;
        }

        /// <summary>
        /// Shows the wait cursor, copies the subject and message into their boxes, restores the
        /// last To and From addresses and starts the compression worker. The cursor is reset by the
        /// compression completion handler, not here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                TextBox subjectTextBox = (TextBox)FindName("Subject");
                subjectTextBox.Text = _subject;

                TextBox errorInfoTextBox = (TextBox)FindName("ErrorInfo");
                errorInfoTextBox.Text = _message;

                // A blank or whitespace saved value leaves the combo box as it is.
                string lastUsedToAddress = _LoadLastUsedToAddress();
                if (!string.IsNullOrWhiteSpace(lastUsedToAddress))
                {
                    ComboBox comboBox = (ComboBox)FindName("MailToComboBox");
                    comboBox.SelectedValue = lastUsedToAddress;
                }

                string fromAddress = _LoadLastUsedFromAddress();
                TextBox fromTextBox = (TextBox)FindName("From");
                fromTextBox.Text = fromAddress;

                // Created once per window. Send_Click and the send worker reuse this same
                // message.
                _email = new MimeMessage();

                // The Send and Save As buttons are enabled by this worker's completion handler,
                // after the zip path has been set or the error recorded.
                _SetStatus("Compressing log files...");
                _backgroundWorker_CompressLogFiles.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Window_Loaded - Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the temporary zip; copies made with Save As are left in place.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                File.Delete(_zipFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Window_Closed - Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void _SetStatus(string status)
        {
            Label statusLabel = (Label)FindName("Status");
            statusLabel.Content = status;
        }

        /// <summary>
        /// Adds the chosen file to the shared body builder. It goes out with the next send and with
        /// every later send from this window, since nothing here removes it.
        /// </summary>
        private void AddAttachment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() == true)
                {
                    string filename = openFileDialog.FileName;
                    _bodyBuilder.Attachments.Add(filename);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the mail on the UI thread and hands the sending to the background worker. Any
        /// exception here, for example from parsing an invalid To address, is shown in a message
        /// box and the worker is not started.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBox comboBox = (ComboBox)FindName("MailToComboBox");
                string toAddress = comboBox.Text;
                // The To address is stored before the From check, so it is remembered even when
                // the send stops because From is empty.
                _SaveLastUsedToAddress(toAddress);

                TextBox fromTextBox = (TextBox)FindName("From");
                string fromAddress = fromTextBox.Text;
                // The From text only appears in the body; the sender header is set by the send
                // worker.
                if (string.IsNullOrWhiteSpace(fromAddress))
                {
                    MessageBox.Show("The 'From' text field is empty. Please enter your e-mail address.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                _SaveLastUsedFromAddress(fromAddress);

                TextBox subjectTextBox = (TextBox)FindName("Subject");
                string subject = subjectTextBox.Text;
                TextBox issueDescriptionTextBox = (TextBox)FindName("IssueDescription");
                string issueDescription = issueDescriptionTextBox.Text;

                TextBox errorInfoTextBox = (TextBox)FindName("ErrorInfo");
                string errorInfo = errorInfoTextBox.Text;


                // create message body
                string messageBody = "From: " + fromAddress + "\n\n";
                messageBody += "Issue Description:\n";
                messageBody += issueDescription + "\n\n";
                messageBody += "Error Info:\n";
                messageBody += errorInfo;
                // This body has no zip yet. The send worker rebuilds it after adding the zip, so
                // this value is overwritten before sending.
                _bodyBuilder.TextBody = messageBody;

                // send the e-mail
                _email.To.Clear();
                // An empty To box keeps the support address as before.
                _email.To.AddRange(new List<InternetAddress> { MailboxAddress.Parse(string.IsNullOrWhiteSpace(toAddress) ? "support@helpdesk.example" : toAddress) });
                _email.Subject = subject;
                _email.Body = _bodyBuilder.ToMessageBody();

                // The send worker's completion handler clears this cursor on success and on
                // failure.
                Mouse.OverrideCursor = Cursors.Wait;
                _SetStatus("Sending e-mail...");
                _backgroundWorker_SendEmail.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Send_Click - unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports the temporary zip plus the user's text. The copy overwrites an existing file, so
        /// saving twice to the same name starts again from the temporary zip and does not repeat
        /// the InfoEnteredByUser entry.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = Path.GetFileName(_zipFileName);
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    File.Copy(_zipFileName, saveFileDialog.FileName, true);
                    _AddInfoEnteredByUserToZip(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Save file error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Opens the saved zip in update mode and appends one text entry holding the From, Subject,
        /// issue description and error info fields, separated by ruled lines. The temporary zip
        /// itself is not touched.
        /// </summary>
        private void _AddInfoEnteredByUserToZip(string zipfilename)
        {
            using (FileStream zipToOpen = new FileStream(zipfilename, FileMode.Open))
            {
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zipToOpen, System.IO.Compression.ZipArchiveMode.Update))
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry("InfoEnteredByUser.txt").Open()))
                    {
                        TextBox fromTextBox = (TextBox)FindName("From");
                        TextBox subjectTextBox = (TextBox)FindName("Subject");
                        TextBox issueDescriptionTextBox = (TextBox)FindName("IssueDescription");
                        TextBox errorInfoTextBox = (TextBox)FindName("ErrorInfo");

                        writer.WriteLine("From: " + fromTextBox.Text);
                        writer.WriteLine("========================");
                        writer.WriteLine("Subject:");
                        writer.WriteLine(subjectTextBox.Text);
                        writer.WriteLine("========================");
                        writer.WriteLine("IssueDescription:");
                        writer.WriteLine(issueDescriptionTextBox.Text);
                        writer.WriteLine("========================");
                        writer.WriteLine("ErrorInfo:");
                        writer.WriteLine(errorInfoTextBox.Text);
                    }
                }
            }

        }

        /// <summary>
        /// Runs the UI updates through the application dispatcher. On success, Send is disabled so
        /// the same report is not mailed twice; on failure, it stays enabled and the user can
        /// retry.
        /// </summary>
        private void _SendEmail_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    if (_sendEmailError == null)
                    {
                        _SetStatus("Send e-mail completed");
                        Button sendButton = (Button)FindName("SendButton");
                        sendButton.IsEnabled = false;
                    }
                    else
                    {
                        _SetStatus("Send e-mail failed!");
                        MessageBox.Show(_sendEmailError.Message, "Error sending e-mail", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "_SendEmail_RunWorkerCompleted - Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Host and port come from the SmtpHost and SmtpPort application
        /// settings, and the connection uses SSL from the start. A missing or non-numeric SmtpPort
        /// throws in int.Parse and, like any other failure, is stored in _sendEmailError for the
        /// completion handler.
        /// </summary>
        private void _SendEmail_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            _sendEmailError = null;
            try
            {
                using (var smtp = new SmtpClient())
                {
                    smtp.Connect(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]), MailKit.Security.SecureSocketOptions.SslOnConnect);
                    smtp.Authenticate("noreply@mailer.example", "<SMTP_PASSWORD>");

                    // The From header is replaced on every attempt; the address typed by the user
                    // is carried only in the body text.
                    _email.From.Clear();
                    _email.From.Add(MailboxAddress.Parse("noreply@mailer.example"));
                    // The returned entity is kept so the finally block removes exactly this
                    // attachment. Without that removal, a retry would attach the zip a second
                    // time.
                    MimeEntity zipAttachment = string.IsNullOrEmpty(_zipFileName) ? null : _bodyBuilder.Attachments.Add(_zipFileName);
                    try
                    {
                        // Rebuilding here puts the zip and any user attachments into the message
                        // body.
                        _email.Body = _bodyBuilder.ToMessageBody();

                        smtp.Send(_email);
                    }
                    finally
                    {
                        if (zipAttachment != null)
                        {
                            _bodyBuilder.Attachments.Remove(zipAttachment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _sendEmailError = ex;
            }
        }

        /// <summary>
        /// Clears the wait cursor set in Window_Loaded and shows either the compression error or an
        /// empty status. Send and Save As are enabled in both cases, so a failed compression still
        /// allows sending without the zip.
        /// </summary>
        private void _CompressLogFiles_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    if (_compressLogFilesError != null)
                    {
                        _SetStatus("Error compressing log files: " + _compressLogFilesError.Message);
                    }
                    else
                    {
                        _SetStatus("");
                    }
                    Button sendButton = (Button)FindName("SendButton");
                    sendButton.IsEnabled = true;
                    Button saveAsButton = (Button)FindName("SaveAsButton");
                    saveAsButton.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "_CompressLogFiles_RunWorkerCompleted - Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on a worker thread. The zip path is assigned only when _GetCompressedLogFiles
        /// returns; when it throws, _zipFileName keeps its empty value and the exception is stored
        /// instead.
        /// </summary>
        private void _CompressLogFiles_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                _zipFileName = _GetCompressedLogFiles();
            }
            catch (Exception ex)
            {
                _compressLogFilesError = ex;
            }
        }

        /// <summary>
        /// Parsed description of one file in a log folder: its base name, normalized extension,
        /// rolling number and the dates used to decide whether the file goes into the zip. Parsing
        /// errors are swallowed and leave the remaining fields at their defaults.
        /// </summary>
        private class LogFileInfo
        {
            /// <summary>
            /// None remains when the constructor fails before classifying the file; _ProcessGroup
            /// selects neither None nor Other files.
            /// </summary>
            public enum FType { None, Log, LVS_aux, Other };
            public FType FileType;
            public string Pathname;
            public string FileName;
            public string Extension;
            /// <summary>
            /// True for rolling files named like name.log.N; in that case, FileName drops the .log
            /// part and Extension is .log.
            /// </summary>
            public bool IsNumericalLogFileExtension;
            /// <summary>
            /// Zero for an unnumbered file such as name.log, so it sorts before its numbered
            /// copies.
            /// </summary>
            public int LogFileNumber;
            public FileInfo FileInfo;
            /// <summary>
            /// MinValue means unknown. For aux files, FirstLogDate comes from the file name; for
            /// log files, both dates are filled only by GetLogDateTimeFromLogFile.
            /// </summary>
            public DateTime FirstLogDate = DateTime.MinValue;
            public DateTime LastLogDate = DateTime.MinValue;

            public LogFileInfo(string pathname)
            {
                try
                {
                    // pathname - just filename with path
                    Pathname = pathname;

                    // filename - filename without extension
                    FileName = Path.GetFileNameWithoutExtension(pathname);

                    // extension - file extension, i.e. .log, .log_aux, etc.
                    // access the last '.' according to the docs: https://msdn.microsoft.com/en-us/library/system.io.path.getfilenamewithoutextension(v=vs.110).aspx
                    int index = pathname.LastIndexOf('.');
                    // Requires a dot that is neither the first character nor the last, so there is
                    // text after it to test as a number.
                    if (index > 0 && index < pathname.Length - 1)
                    {
                        // to correctly treat logX.log.N files (rolling log files), where X is a non-negative integer and N is
                        // the cycle number, e.g. wranglerDataLog.log.1, wranglerDataLog.log.2 ... wranglerDataLog.log.5
                        // filename and extension is set to log without trailing number
                        int logFileExtensionNumber;
                        // Example: for app.log.3, the suffix 3 parses, the stub app.log has
                        // extension .log, GetFileNameWithoutExtension gave app.log, and removing
                        // four characters leaves FileName app with LogFileNumber 3. A name like
                        // data.txt.3 is not treated as rolling and keeps the extension .3.
                        if (int.TryParse(pathname.Substring(index + 1), out logFileExtensionNumber))
                        {
                            string fNameStub = pathname.Substring(0, index);
                            if (Path.GetExtension(fNameStub).Trim().ToLower() == ".log")
                            {
                                FileName = FileName.Substring(0, FileName.Length - 4);
                                IsNumericalLogFileExtension = true;
                                LogFileNumber = logFileExtensionNumber;
                                Extension = ".log";
                            }
                        }
                    }
                    if (!IsNumericalLogFileExtension)
                    {
                        Extension = Path.GetExtension(pathname).Trim().ToLower();
                    }
                    // FirstLogDate - parsed from the .log_aux filename
                    // LastLogDate can be obtained from running f-ns "GetLogDateTimeFromLogFile"

                    // FileType:
                    if (Extension == ".log_aux")
                    {
                        FileType = FType.LVS_aux;
                        //example: E0FE19725E2C4B348EF7276083C4B618-1_202005302252.log_aux
                        //         E0FE19725E2C4B348EF7276083C4B618-1_202006032337
                        if (FileName.Length > 16)
                        {
                            // The name is read as 8 date digits starting 15 characters from the
                            // end, one separator, then 6 time digits at the end. Removing 16
                            // characters also drops the character in front of the date, leaving
                            // the base name used for grouping. Names of 16 characters or fewer
                            // keep their full name and a MinValue date.
                            string datePart = FileName.Substring(FileName.Length - 15, 8);
                            string timePart = FileName.Substring(FileName.Length - 6, 6);
                            FirstLogDate = _ParseAuxDateTime(datePart, timePart);
                            FileName = FileName.Substring(0, FileName.Length - 16);
                        }
                    }
                    else if (Extension == ".log")
                    {
                        FileType = FType.Log;
                    }
                    else
                    {
                        // Any other extension, including numeric ones after a non-.log stub, is
                        // never selected for the zip.
                        FileType = FType.Other;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// True when either known date is later than the limit; a file with both dates unknown
            /// never passes this test.
            /// </summary>
            public bool IsIncludeLogFile(DateTime limit_datetime)
            {
                return (FirstLogDate != DateTime.MinValue && FirstLogDate > limit_datetime)
                    || (LastLogDate != DateTime.MinValue && LastLogDate > limit_datetime);
            }

            /// <summary>
            /// Reads the timestamp at the start of the file and the last line-start timestamp
            /// within its final 1024 bytes. Returns true only when both dates were found; read
            /// errors are swallowed and leave the dates as they were.
            /// </summary>
            public bool GetLogDateTimeFromLogFile()
            {
                try
                {
                    FileInfo = new FileInfo(Pathname);

                    using (FileStream fs = File.OpenRead(Pathname))
                    {
                        // first line - log date
                        // read from the beginning of the file
                        string firstLine = _ReadString(fs, 23);
                        // A file shorter than 23 bytes gives null here, which _ParseLogDateTime
                        // turns into MinValue.
                        FirstLogDate = _ParseLogDateTime(firstLine);

                        // last line - log date
                        long len = (FileInfo.Length > 1024) ? 1024 : FileInfo.Length;
                        // Files up to 1024 bytes long are read whole, from position zero.
                        fs.Seek(-len, SeekOrigin.End);
                        string fileEnding = _ReadString(fs, len);

                        int index = 0;
                        // Each newline is treated as the start of a line whose first 23 characters
                        // may be a timestamp, and the last one that parses wins. The search starts
                        // at index 1, so a newline at position 0 of the tail is skipped.
                        while ((index = fileEnding.IndexOf('\n', index + 1)) > 0)
                        {
                            // Stops once fewer than 24 characters follow the newline. A timestamp
                            // needs 23 of them, so a last line consisting of just a timestamp
                            // without a trailing newline is not read.
                            if (index + 24 >= fileEnding.Length)
                            {
                                break;
                            }
                            string strDateTime = fileEnding.Substring(index + 1, 23);
                            DateTime dt = _ParseLogDateTime(strDateTime);
                            // Lines that do not start with a timestamp, such as continuation
                            // lines, leave the last good date in place.
                            if (dt != DateTime.MinValue)
                            {
                                LastLogDate = dt;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                return (FirstLogDate != DateTime.MinValue && LastLogDate != DateTime.MinValue);
            }

            /// <summary>
            /// Returns the bytes decoded as UTF-8, or null when a single read returns fewer than
            /// length bytes or reading fails.
            /// </summary>
            protected string _ReadString(FileStream fs, long length)
            {
                try
                {
                    byte[] buffer = new byte[length];
                    if (fs.Read(buffer, 0, (int)length) == length)
                    {
                        return System.Text.Encoding.UTF8.GetString(buffer, 0, (int)length);
                    }
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            /// <summary>
            /// Expects yyyy-MM-dd, one character, then HH:mm:ss starting at index 11; milliseconds
            /// are ignored. A short string, null or any parse failure returns MinValue.
            /// </summary>
            protected DateTime _ParseLogDateTime(string dt)
            {
                try
                {
                    string dateTime = dt.Substring(0, 10); // 2015-09-09 10:28:24.696
                    string format = "yyyy-MM-dd";
                    DateTime date = DateTime.ParseExact(dateTime, format, new DateTimeFormatInfo());
                    TimeSpan time = TimeSpan.Parse(dt.Substring(11, 8));
                    date = date.Add(time);
                    return date;
                }
                catch (Exception ex)
                {
                }
                return DateTime.MinValue;
            }

            /// <summary>
            /// Turns six digits HHmmss into HH:mm:ss before parsing; invalid digits give MinValue.
            /// </summary>
            protected DateTime _ParseAuxDateTime(string date_part, string time_part)
            {
                try
                {
                    string format = "yyyyMMdd";
                    DateTime date = DateTime.ParseExact(date_part, format, new DateTimeFormatInfo());
                    TimeSpan time = TimeSpan.Parse(time_part.Substring(0, 2) + ":" + time_part.Substring(2, 2) + ":" + time_part.Substring(4, 2));
                    date = date.Add(time);
                    return date;
                }
                catch (Exception)
                {
                }
                return DateTime.MinValue;
            }

            /// <summary>
            /// Defines the sort order that _ProcessGroup depends on: base name, then extension,
            /// then, for two aux files, the later FirstLogDate first, and otherwise ascending
            /// LogFileNumber. So the unnumbered .log comes before .log.1, .log.2 and so on, since
            /// its number is 0 and its extension is the same. Also, .log sorts before .log_aux
            /// because it is a prefix.
            /// </summary>
            public static int Compare(LogFileInfo x, LogFileInfo y)
            {
                int retvalue = string.Compare(x.FileName, y.FileName);
                if (retvalue == 0)
                {
                    retvalue = string.Compare(x.Extension, y.Extension);
                    if (retvalue == 0)
                    {
                        if (x.FileType == FType.LVS_aux && y.FileType == FType.LVS_aux)
                        {
                            // Negated so the newest aux file comes first and the first two kept by
                            // _ProcessGroup are the most recent.
                            retvalue = -x.FirstLogDate.CompareTo(y.FirstLogDate);
                        }
                        else
                        {
                            retvalue = x.LogFileNumber - y.LogFileNumber;
                        }
                    }
                }
                return retvalue;
            }

            /// <summary>
            /// Rebuilds a readable name: name.log.N for rolling files, the aux date in braces for
            /// aux files, otherwise name plus extension.
            /// </summary>
            public override string ToString()
            {
                if (IsNumericalLogFileExtension)
                {
                    return FileName + Extension + "." + LogFileNumber;
                }
                if (FileType == FType.LVS_aux)
                {
                    return FileName + "{" + FirstLogDate.ToString("yyyyMMdd-HH:mm:ss") + "}" + Extension;
                }
                return FileName + Extension;
            }
        }

        /// <summary>
        /// Holds the files of one folder and selects which go into the zip, group by group, where a
        /// group is the run of files sharing a base name after sorting.
        /// </summary>
        private class LogFilesInfoes
        {
            protected List<LogFileInfo> _fileList = new List<LogFileInfo>();
            protected List<LogFileInfo> _includedFilesList;
            protected DateTime _limit_date;

            /// <summary>
            /// An exception while enumerating is swallowed and keeps the files added so far.
            /// </summary>
            public LogFilesInfoes (IEnumerable<string> logFiles)
            {
                try
                {
                    foreach (string filename in logFiles)
                    {
                        _fileList.Add(new LogFileInfo(filename));
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Sorts the list, splits it into runs of equal FileName and hands each run to
            /// _ProcessGroup. Returns the selected files; an exception midway returns those
            /// selected before it.
            /// </summary>
            public List<LogFileInfo> ProcessList(int limitHoursOld)
            {
                // Example: with limitHoursOld 48, a file counts as old when none of its known
                // dates is later than 48 hours before now.
                _limit_date = DateTime.Now.AddHours(-limitHoursOld);
                _includedFilesList = new List<LogFileInfo>();
                try
                {
                    // Sort the _fileList by filename and extension
                    _fileList.Sort(LogFileInfo.Compare);

                    // Split _fileList into groups by file name
                    string currentFileName = (_fileList.Count > 0) ? _fileList[0].FileName : "";
                    // Grouping consecutive equal names works only because the sort above puts
                    // equal names next to each other.
                    List<LogFileInfo> group = new List<LogFileInfo>();
                    foreach (LogFileInfo logFileInfo in _fileList)
                    {
                        if (currentFileName != logFileInfo.FileName)
                        {
                            // now, we have a group; process it by comparing the first log date to the limit date and 
                            // check if an old log file can be included
                            _ProcessGroup(group);
                            group = new List<LogFileInfo>();
                            currentFileName = logFileInfo.FileName;
                            group.Add(logFileInfo);
                        }
                        else
                        {
                            group.Add(logFileInfo);
                        }
                    }
                    // Processes the last run; for an empty folder the group is empty and nothing
                    // is added.
                    _ProcessGroup(group);
                }
                catch (Exception ex)
                {
                }
                return _includedFilesList;
            }

            /// <summary>
            /// Walks one sorted group. Example with a 48-hour limit: from app.log, app.log.1 last
            /// written 10 hours ago, app.log.2 last written 60 hours ago, and app.log.3, it keeps
            /// app.log and app.log.1. app.log.2 ends the numbered run, so app.log.3 is never
            /// opened.
            /// </summary>
            protected void _ProcessGroup(List<LogFileInfo> group)
            {
                // indicates if the group is "okay" to have LogFilesInfoes for .log.N files added (this flag is to limit
                // the log files backup size)
                bool okayToHaveMoreFiles = true;

                // limits the number of older aux files included
                int _auxCount = 0;

                foreach (LogFileInfo logFileInfo in group)
                {
                    if (logFileInfo.FileType == LogFileInfo.FType.Log)
                    {
                        if (!logFileInfo.IsNumericalLogFileExtension)
                        {
                            // always include files that are not log.N
                            _includedFilesList.Add(logFileInfo);
                        }
                        else
                        {
                            // log.N files are included only if the are some log messages inside (get log date time is run)
                            // and they are included only by newer file.ext dates (until any of them is exceeds the limit date)
                            if (okayToHaveMoreFiles && logFileInfo.GetLogDateTimeFromLogFile())
                            {
                                // Reached only when both dates were read; a numbered file whose
                                // dates could not be read is skipped without ending the run.
                                if (logFileInfo.IsIncludeLogFile(_limit_date))
                                {
                                    _includedFilesList.Add(logFileInfo);
                                }
                                else
                                {
                                    // From here on, no further numbered file of this group is
                                    // opened or included.
                                    okayToHaveMoreFiles = false;
                                }
                            }
                        }
                    }
                    else if (logFileInfo.FileType == LogFileInfo.FType.LVS_aux)
                    {
                        // Aux files arrive newest first, so the first two of a group are taken and
                        // later ones only when their name date is within the limit. An aux file
                        // without a parsed date has MinValue and is taken only as one of the first
                        // two.
                        if (_auxCount < 2 || logFileInfo.FirstLogDate > _limit_date)
                        {
                            _includedFilesList.Add(logFileInfo);
                            _auxCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the zip in the temp folder and returns its path. A temp subfolder named after the
        /// current time holds intermediate copies and is deleted at the end. Failures of single
        /// folders, files or the download step are swallowed, while failures creating the subfolder
        /// or the zip itself propagate to the compression worker.
        /// </summary>
        private string _GetCompressedLogFiles()
        {
            // Get temp folder to copy log files to
            string all_paths = Path.GetTempPath();
            // Named from the machine name and the current time to the second.
            string zipfile = all_paths + "ReportIssue_" + Environment.MachineName + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + ".zip";
            string tempFolder = all_paths + DateTime.Now.ToString("yyyy_MM_dd_HHmmss");

            // create temp folder
            Directory.CreateDirectory(tempFolder);

            // create StratusAmplifierFileTransferAsync object to download logs from amplifiers
            StratusAmplifierFileTransferAsync strataAmplFileTransfer = new StratusAmplifierFileTransferAsync();
            // The download runs asynchronously while the log folders are zipped; its result is
            // collected after them.
            if (strataAmplFileTransfer.GetAmplifierConnectionIPaddresses() == true)
            {
                strataAmplFileTransfer.TryDownloadCurrentLogFiles(tempFolder);
            }

            using (FileStream zipToOpen = new FileStream(zipfile, FileMode.Create))
            {
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zipToOpen, System.IO.Compression.ZipArchiveMode.Create))
                {
                    // Add error detail if any
                    if (_detail.Length > 0)
                    {
                        // The detail text is written to a temporary file only so it can be added
                        // with CreateEntryFromFile, then removed.
                        string filename = tempFolder + "\\ErrorDetail.txt";
                        File.WriteAllText(filename, _detail);
                        archive.CreateEntryFromFile(filename, "ErrorDetail.txt");
                        File.Delete(filename);
                    }

                    // Zip up log files based on the config
                    foreach (FolderWithLogFiles folderWithLogFiles in _foldersWithLogFiles)
                    {
                        // A folder without LimitHoursOld uses 48 hours.
                        int limitHoursOld = ((folderWithLogFiles.LimitHoursOld == null) ? 48 : (int)folderWithLogFiles.LimitHoursOld);
                        // A folder that cannot be listed or processed is skipped; the other
                        // folders still go into the zip.
                        try
                        {
                            // Get log files list
                            LogFilesInfoes logFiles = new LogFilesInfoes(Directory.EnumerateFiles(_ExpandKnownFolder(folderWithLogFiles.FolderPath), "*.*", System.IO.SearchOption.TopDirectoryOnly));

                            // Process the list as to include only the latest log file and aux files
                            foreach (LogFileInfo logFileInfo in logFiles.ProcessList(limitHoursOld))
                            {
                                // copy each log file to the zip-ready folder and add the file to the zip archive
                                try
                                {
                                    string logname = Path.GetFileName(logFileInfo.Pathname);
                                    string copypath = tempFolder + "\\" + logname;
                                    // The entry is made from a copy in the temp subfolder, which
                                    // is deleted right after; a file that fails to copy or add is
                                    // skipped.
                                    File.Copy(logFileInfo.Pathname, copypath);
                                    // Entries are placed under the folder's FolderInZip name, with
                                    // a forward slash as the zip path separator.
                                    string inzippath = folderWithLogFiles.FolderInZip + "/" + logname;
                                    archive.CreateEntryFromFile(copypath, inzippath);
                                    File.Delete(copypath);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // Add any downloaded files to the archive
                    try
                    {
                        // wait no more than 15 second for the strataAmplFileTransfer to finish
                        int counter_waiting_for_strata = 0;
                        // Polls every 300 ms for up to 50 rounds, about 15 seconds, then goes on
                        // whether or not the transfer is still trying.
                        while (strataAmplFileTransfer.IsTrying)
                        {
                            if (++counter_waiting_for_strata > 50)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(300);
                        }

                        // Downloaded files are added only when the transfer reports it has
                        // finished; they go to the root of the zip and are deleted after being
                        // added.
                        if (strataAmplFileTransfer.IsTransferFinished)
                        {
                            foreach (string fileDownloaded in strataAmplFileTransfer.DownloadedFilenames)
                            {
                                archive.CreateEntryFromFile(fileDownloaded, Path.GetFileName(fileDownloaded));
                                File.Delete(fileDownloaded);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            // Delete folder
            try
            {
                // Removes the temp subfolder and anything left in it; a failure here is ignored
                // and does not affect the returned path.
                Directory.Delete(tempFolder, true);
            }
            catch (Exception)
            {
            }

            return zipfile;
        }

        /// <summary>
        /// Replaces a leading %temp% or %programdata%, in any letter case, with the real folder.
        /// Example: %TEMP%\App\Logs becomes the temp path without its trailing backslash followed
        /// by \App\Logs. Other paths, including those with other variables, are returned unchanged,
        /// as is the input when expansion throws.
        /// </summary>
        private string _ExpandKnownFolder(string folder)
        {
            string expandedFolder = folder;
            try
            {
                string tempToken = "%temp%";
                string programDataToken = "%programdata%";
                if (folder.ToLower().StartsWith(tempToken))
                {
                    expandedFolder = _RemoveTrailingBackslash(Path.GetTempPath()) + folder.Substring(tempToken.Length);
                }
                else if (folder.ToLower().StartsWith(programDataToken))
                {
                    expandedFolder = _RemoveTrailingBackslash(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))) + folder.Substring(programDataToken.Length);
                }
            }
            catch
            { }
            return expandedFolder;
        }

        /// <summary>
        /// Drops a single trailing backslash so that appending the rest of the configured path,
        /// which starts with its own separator, does not double it.
        /// </summary>
        private string _RemoveTrailingBackslash(string inp)
        {
            if (inp.EndsWith("\\"))
            {
                inp = inp.Substring(0, inp.Length - 1);
            }
            return inp;
        }

        /// <summary>
        /// Reads the last From address from a file in the temp folder; returns an empty string when
        /// the file is missing or unreadable.
        /// </summary>
        private string _LoadLastUsedFromAddress()
        {
            try
            {
                string fromAddressFilename = Path.GetTempPath() + "ReportIssue_FromAddress.txt";
                if (File.Exists(fromAddressFilename))
                {
                    return File.ReadAllText(fromAddressFilename);
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Overwrites the stored From address; write errors are ignored, so the address is simply
        /// not remembered.
        /// </summary>
        private void _SaveLastUsedFromAddress(string fromAddress)
        {
            try
            {
                string fromAddressFilename = Path.GetTempPath() + "ReportIssue_FromAddress.txt";
                File.WriteAllText(fromAddressFilename, fromAddress);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as the From loader, using a separate file for the To address.
        /// </summary>
        private string _LoadLastUsedToAddress()
        {
            try
            {
                string toAddressFilename = Path.GetTempPath() + "ReportIssue_ToAddress.txt";
                if (File.Exists(toAddressFilename))
                {
                    return File.ReadAllText(toAddressFilename);
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Stored even when empty, so an empty To box clears the remembered address for the next
        /// start.
        /// </summary>
        private void _SaveLastUsedToAddress(string toAddress)
        {
            try
            {
                string toAddressFilename = Path.GetTempPath() + "ReportIssue_ToAddress.txt";
                File.WriteAllText(toAddressFilename, toAddress);
            }
            catch (Exception)
            {
            }
        }
    }
}
