/*
 * Runs a desktop time-tracking window. Project and task lists are read from an XML file in the
 * per-user application data folder into two combo boxes, and the start/stop button is enabled only
 * when both lists have entries. Starting locks the choices and runs a BackgroundWorker that puts
 * the elapsed time on the counter label once a second. Stopping cancels the worker and appends one
 * timebooking element, with ids, names and start and end times, to a second XML file. The sync
 * button logs in with the stored credentials and posts that file to the server; on a "success"
 * reply it archives the file under a timestamped name and deletes it, so the next stop starts a
 * fresh file. Minimizing hides the window behind a tray icon whose menu and double-click restore
 * or close it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Forms.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace WpfTimebooking
{
    /// <summary>
    /// One project entry, read from a &lt;project&gt; item with &lt;projectid&gt; and
    /// &lt;projectname&gt; child elements; the combo box shows ProjectName and uses ProjectId as
    /// its value.
    /// </summary>
    public class Projects
    {
        [XmlElement("projectid")]
        public Int32 ProjectId {get; set;}
        [XmlElement("projectname")]
        public String ProjectName {get; set;}
    }

    /// <summary>
    /// One task entry, read from a &lt;task&gt; item with &lt;taskid&gt; and &lt;taskname&gt; child
    /// elements; the combo box shows TaskName and uses TaskId as its value.
    /// </summary>
    public class Tasks
    {
        [XmlElement("taskid")]
        public Int32 TaskId {get; set;}
        [XmlElement("taskname")]
        public String TaskName {get; set;}
    }

    /// <summary>
    /// Shape of the projects-and-tasks file: a &lt;mivavel&gt; root holding a &lt;projects&gt; list
    /// of &lt;project&gt; items and a &lt;tasks&gt; list of &lt;task&gt; items. Both lists start
    /// empty rather than null.
    /// </summary>
    [XmlRoot("mivavel")]
    public class ProjectsAndTasks
    {
        [XmlArray("projects")]
        [XmlArrayItem("project")]
        public List<Projects> projects = new List<Projects>();

        [XmlArray("tasks")]
        [XmlArrayItem("task")]
        public List<Tasks> tasks = new List<Tasks>();
    }

    /// <summary>
    /// Uses the same element names as the &lt;timebooking&gt; entries that
    /// writeRecordedTimeToXMLFile builds by hand.
    /// </summary>
    [XmlRoot("timebooking")]
    public class Timebooking
    {
        [XmlElement("projectid")]
        public Int32 Projectid { get; set;}
        [XmlElement("projectname")]
        public String Projectname { get; set; }
        [XmlElement("taskid")]
        public Int32 Taskid { get; set; }
        [XmlElement("taskname")]
        public String Taskname { get; set; }
        [XmlElement("starttime")]
        public DateTime begin { get; set; }
        [XmlElement("endtime")]
        public DateTime end { get; set; }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Shown in the notification area only while the window is minimized, and disposed when a
        /// close is confirmed.
        /// </summary>
        private NotifyIcon trayIcon = new NotifyIcon();
        /// <summary>
        /// Static, so all MainWindow instances share it. It is true between Start and Stop, and
        /// worker_RunWorkerCompleted reads it to decide whether to run the worker again.
        /// </summary>
        private static bool isStarted = false;
        /// <summary>
        /// Replaced as a whole by each successful LoadFromXML; the combo boxes bind directly to its
        /// two lists.
        /// </summary>
        private ProjectsAndTasks ProjectsAndTasksObject = new ProjectsAndTasks();
        /// <summary>
        /// A single worker is reused for every recording, and it is only cancelled, never
        /// recreated.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Set on Start. worker_DoWork measures elapsed time from this value on its own thread.
        /// </summary>
        private DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// These four fields are a snapshot of the selected project and task taken at Start, and
        /// they are what Stop writes into the booking.
        /// </summary>
        private String currentProjectName = "";
        private int currentProjectId = 0;
        private String currentTaskName = "";
        private int currentTaskId = 0;
        /// <summary>
        /// begin holds the start time and end holds the stop time of the current booking; both are
        /// formatted into the bookings file.
        /// </summary>
        private DateTime begin = DateTime.MinValue;
        private DateTime end = DateTime.MinValue;
        private String url = Properties.Settings.Default.server + "/windowsValidate.do";
        /// <summary>
        /// These fields are read once, when the window is created, so credentials changed later in
        /// the Settings dialog do not reach this window's sync.
        /// </summary>
        private String username = Properties.Settings.Default.username;
        private String password = Properties.Settings.Unprotect(Properties.Settings.Default.password);

        public MainWindow()
        {
            InitializeComponent();
            trayIcon.MouseDown += new MouseEventHandler(trayIcon_MouseDown);
            trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);

            // The recording indicator stays hidden until Start shows it.
            stkpRecording.Visibility = Visibility.Hidden;
            lblIndicator.Visibility = Visibility.Hidden;
            lblIndicatorProject.Visibility = Visibility.Hidden;


            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
            // ReportProgress throws unless WorkerReportsProgress is true, and CancelAsync throws
            // unless WorkerSupportsCancellation is true, so both flags are set before the worker
            // is used.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // If the file is missing or cannot be read, the combo boxes stay unbound and empty, so
            // the check below disables Start.
            if (LoadFromXML())
            {
                LoadProjectCombobox();
                LoadTaskCombobox();
            }
            checkProjectsAndTasks();
        }


        /// <summary>
        /// Start reads both combo boxes' selected items, so it is disabled whenever either list is
        /// empty.
        /// </summary>
        private void checkProjectsAndTasks()
        {
            if (cbProjects.Items.Count == 0 || cbTasks.Items.Count == 0)
            {
                btnStartStop.IsEnabled = false;
            }
            else
            {
                btnStartStop.IsEnabled = true;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, which here is the
        /// UI thread, so the label can be set directly. UserState is a TimeSpan, so it prints as
        /// 00:05:07, or with a day prefix such as 1.01:03:04.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            lblCounter.Content = e.UserState.ToString();
        }

        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Start was clicked again while the stopped worker still slept: run it for the new start.
            if (isStarted)
                worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a background thread. Cancellation is checked only between one-second sleeps, so
        /// after Stop the loop can run for up to about a second longer.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            while (!worker.CancellationPending)
            {
                // Elapsed time since startTime. After 25h 3m 4s the label shows 1.01:03:04.
                TimeSpan diff = DateTime.Now - startTime;
                // Rebuilding the TimeSpan drops the fractional seconds, so 00:00:05.734 is shown
                // as 00:00:05.
                diff = new TimeSpan(diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
                // The percentage value of 1 is ignored; only the TimeSpan passed as UserState is
                // used.
                worker.ReportProgress(1, diff);
                System.Threading.Thread.Sleep(1000);
            }
        }

        void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        void trayIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Opens the ContextMenu stored under the "TrayMenu" key in the window's resources.
                ContextMenu menu = (ContextMenu)this.FindResource("TrayMenu");
                menu.IsOpen = true;
            }
        }
        
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Close triggers VPAWindow_Closing, which asks for confirmation first.
            Close();
        }

        /// <summary>
        /// Yes disposes the tray icon so it does not stay in the notification area, then shuts the
        /// application down. No cancels the close and leaves the window open.
        /// </summary>
        private void VPAWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MessageBox.Show("Do you want to close this Application?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                trayIcon.Dispose();
                System.Windows.Application.Current.Shutdown();
            }
            else
                e.Cancel = true;
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void VPAWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {

            Settings settings = new Settings();
            settings.ShowDialog();

        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Minimized swaps the taskbar entry for the tray icon and shows a five-second balloon;
        /// Normal reverses this. Maximized matches neither branch and changes nothing.
        /// </summary>
        private void VPAWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                trayIcon.BalloonTipTitle = "Mivavel Timebooking App";
                trayIcon.BalloonTipText = "The program is running in background..";
                trayIcon.Text = "Mivavel Timebooking App";
                trayIcon.BalloonTipIcon = ToolTipIcon.Info;
                // If the icon resource fails to load, only a message is shown, and the icon is
                // still made visible below.
                try
                {
                    trayIcon.Icon = Properties.Resources.mivavel;
                }
                catch (Exception)
                {
                    MessageBox.Show("Can't load tray icon!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                trayIcon.Visible = true;
                trayIcon.ShowBalloonTip(5000);
            }
            else if (this.WindowState == WindowState.Normal)
            {
                trayIcon.Visible = false;
                this.ShowInTaskbar = true;
                this.Activate();
            }
        }

        /// <summary>
        /// Writes the given object to the same file that LoadFromXML reads. FileMode.Create
        /// truncates any existing file.
        /// </summary>
        public void saveToXML(ProjectsAndTasks projectsAndTasksObject)
        {
            using (FileStream fs = new FileStream(Application.UserAppDataPath + "\\mivavel.xml", FileMode.Create))
            {

                
                XmlSerializer serializer = new XmlSerializer(typeof(ProjectsAndTasks));

                serializer.Serialize(fs, projectsAndTasksObject);
            }
        }

        /// <summary>
        /// Returns false when the file is missing or deserialization throws; in both cases
        /// ProjectsAndTasksObject keeps its previous value.
        /// </summary>
        public bool LoadFromXML()
        {
            // check if file exists
            if (!File.Exists(Application.UserAppDataPath + "\\mivavel.xml"))
            {
                return false;
            }

            try
            {
                using (FileStream fs = new FileStream(Application.UserAppDataPath + "\\mivavel.xml", FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ProjectsAndTasks));

                    // Declares an object variable of the type to be deserialized.
                    ProjectsAndTasksObject = (ProjectsAndTasks)serializer.Deserialize(fs);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds to the list itself, shows names, uses ids as the selected value, and selects the
        /// first project when there is one.
        /// </summary>
        public void LoadProjectCombobox()
        {
            cbProjects.ItemsSource = ProjectsAndTasksObject.projects;
            cbProjects.DisplayMemberPath = "ProjectName";
            cbProjects.SelectedValuePath = "ProjectId";
            if (cbProjects.Items.Count > 0)
                cbProjects.SelectedItem = cbProjects.Items[0];
        }

        /// <summary>
        /// Same binding as the project combo box, applied to the task list.
        /// </summary>
        public void LoadTaskCombobox()
        {
            cbTasks.ItemsSource = ProjectsAndTasksObject.tasks;
            cbTasks.DisplayMemberPath = "TaskName";
            cbTasks.SelectedValuePath = "TaskId";
            if (cbTasks.Items.Count > 0)
                cbTasks.SelectedItem = cbTasks.Items[0];
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
 
        }

        /// <summary>
        /// Reloads both lists from the file and rechecks whether Start can be enabled, repeating
        /// the constructor's steps.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (LoadFromXML())
            {
                LoadProjectCombobox();
                LoadTaskCombobox();
            }
            checkProjectsAndTasks();
        }

        /// <summary>
        /// A single button toggles between Start and Stop, depending on isStarted.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (!isStarted)
            {
                startTime = DateTime.Now;
                begin = startTime;
                // Names come from the combo boxes' Text and ids from the selected objects; Start
                // is enabled only when both lists have items, and loading selects the first item
                // of each.
                currentProjectName = cbProjects.Text;
                currentTaskName = cbTasks.Text;
                Projects selectedProject = (Projects)cbProjects.SelectedItem;
                currentProjectId = selectedProject.ProjectId;
                Tasks selectedTask = (Tasks)cbTasks.SelectedItem;
                currentTaskId = selectedTask.TaskId;
                btnStartStop.Content = "Stop timetracking";
                isStarted = true;

                cbProjects.IsEnabled = false;
                cbTasks.IsEnabled = false;

                stkpRecording.Visibility = Visibility.Visible;
                lblIndicatorCaption.Content = "Recording time for:";
                lblIndicator.Visibility = Visibility.Visible;
                lblIndicator.Content = cbTasks.Text;
                lblIndicatorProject.Visibility = Visibility.Visible;
                lblIndicatorProject.Content = cbProjects.Text;
                lblSelect.Visibility = Visibility.Hidden;
                
                // After a quick Stop then Start the worker may still be busy in its one-second
                // sleep; worker_RunWorkerCompleted then runs it again.
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();

            }
            else if (isStarted)
            {
                // isStarted is cleared before CancelAsync, so worker_RunWorkerCompleted does not
                // restart the worker. The counter label keeps its last value.
                isStarted = false;
                end = DateTime.Now;
                worker.CancelAsync();

                // end was set just above, so this call writes the finished booking with both its
                // start and end times.
                writeRecordedTimeToXMLFile();

                btnStartStop.Content = "Start timetracking";

                cbProjects.IsEnabled = true;
                cbTasks.IsEnabled = true;
                
                // Any new booking makes sync available again, undoing the "up-to-date" disabled
                // state left by a successful sync.
                String btnSyncTxt = btnSync.Content.ToString();

                if (!(btnSyncTxt.Equals("sync"))) {
                    btnSync.Content = "sync";
                    btnSync.IsEnabled = true;
                }
                stkpRecording.Visibility = Visibility.Hidden;
                lblIndicatorCaption.Content = "Nothing to record.";
                lblIndicator.Visibility = Visibility.Hidden;
                lblSelect.Visibility = Visibility.Visible;
                lblIndicator.Content = "";
                lblIndicatorProject.Content = "";
                lblIndicatorProject.Visibility = Visibility.Hidden;

            }

        }

        /// <summary>
        /// Creates the bookings file with an empty &lt;mivavel&gt; root if it is missing, then
        /// loads it, appends one &lt;timebooking&gt; with six child elements, and saves the whole
        /// file again.
        /// </summary>
        private void writeRecordedTimeToXMLFile()
        {

            // XML doc creation
            if (!File.Exists(Application.UserAppDataPath + "\\mivavelTimebooking.xml"))
            {
                // Create a branch new XML doc ( by using XMLwriter)
                using (XmlWriter writer = XmlWriter.Create(Application.UserAppDataPath + "\\mivavelTimebooking.xml"))
                {
                    writer.WriteStartDocument();
                    writer.WriteWhitespace("\n");
                    // The root element is mivavel
                    writer.WriteStartElement("mivavel");
                    writer.WriteWhitespace("\n");
                    // End the root element
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            

            // HH is the 24-hour clock, so 2:05:09 PM is written as 14:05:09, after the
            // dot-separated year, month and day with a trailing dot.
            String myfmt = "yyyy.MM.dd. HH:mm:ss";

            // Load current xml file
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(Application.UserAppDataPath + "\\mivavelTimebooking.xml");

            // Insert a time booking

            // 1. Select the root node:
            XmlNode root = doc.DocumentElement;

            // 2. Create the register element <timebooking>
            XmlElement timebooking_element = doc.CreateElement("timebooking");

            // 3. Create the child elements
            XmlElement projectid_element = doc.CreateElement("projectid");
            projectid_element.InnerText = currentProjectId.ToString();
            timebooking_element.AppendChild(projectid_element);

            XmlElement projectname_element = doc.CreateElement("projectname");
            projectname_element.InnerText = currentProjectName;
            timebooking_element.AppendChild(projectname_element);

            XmlElement taskid_element = doc.CreateElement("taskid");
            taskid_element.InnerText = currentTaskId.ToString();
            timebooking_element.AppendChild(taskid_element);

            XmlElement taskname_element = doc.CreateElement("taskname");
            taskname_element.InnerText = currentTaskName;
            timebooking_element.AppendChild(taskname_element);

            XmlElement starttime_element = doc.CreateElement("starttime");
            starttime_element.InnerText = begin.ToString(myfmt);
            timebooking_element.AppendChild(starttime_element);

            XmlElement endtime_element = doc.CreateElement("endtime");
            endtime_element.InnerText = end.ToString(myfmt);
            timebooking_element.AppendChild(endtime_element);

            // 4. Put <timebooking> as a new member (child) of the root
            root.AppendChild(timebooking_element);
            
            // 5. Save and overwrite file
            doc.Save(Application.UserAppDataPath + "\\mivavelTimebooking.xml");

        }

        // if the selected project was changed we resetting the current timer
        private void cbProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only resets the label. The combo boxes are disabled while recording, so this cannot
            // run during a running count.
            lblCounter.Content = "00:00:00";
        }

        // if the selected task was changed we resettings the current timer
        private void cbTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lblCounter.Content = "00:00:00";
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

            // Opened with Show rather than ShowDialog, so the main window stays usable.
            Timebookings timebookingsWindow = new Timebookings();
            timebookingsWindow.Show();
        }

        /// <summary>
        /// The same client object does the form login and then the upload. The login is synchronous
        /// and its reply is ignored; any exception from it, from a missing bookings file or from
        /// starting the upload shows the error message, while upload failures arrive in
        /// client_UploadDataCompleted.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            try
            {
                // login to post data
                CookieAwareClient client = new CookieAwareClient();
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("UserTO.userName", username);
                nvc.Add("UserTO.userPassword", password);
                client.UploadValues(url, nvc);

                Uri uri = new Uri(Properties.Settings.Default.server + "/TimebookingAppServlet");

                client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Application.UserAppDataPath + "\\mivavelTimebooking.xml");

                // The body is the whole bookings document, serialized to a string and encoded as
                // UTF-8.
                byte[] postedData = Encoding.UTF8.GetBytes(doc.OuterXml);

                client.UploadDataCompleted += new UploadDataCompletedEventHandler(client_UploadDataCompleted);
                client.UploadDataAsync(uri, postedData);

            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Can not sync. :(", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }  
        }

        /// <summary>
        /// WebClient raises this on the context that started the upload, here the UI thread, so
        /// btnSync can be changed directly. The reply must equal "success" exactly, with no
        /// trimming.
        /// </summary>
        void client_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Can not sync. :(", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            String result = Encoding.UTF8.GetString(e.Result);
            Console.WriteLine(result);
            if (result.Equals("success"))
            {
                if (File.Exists(Application.UserAppDataPath + "\\mivavelTimebooking.xml"))
                {
                    // The archive name uses unpadded parts, so 9:05:03 becomes _9-5-3. With
                    // overwrite set to true, a second sync within the same second replaces the
                    // earlier archive.
                    DateTime currentDate = System.DateTime.Now;
                    try
                    {
                        File.Copy(Application.UserAppDataPath + "\\mivavelTimebooking.xml", Application.UserAppDataPath + "\\mivavelTimebooking" + currentDate.Year + "-" + currentDate.Month + "-" + currentDate.Day + "_" + currentDate.Hour + "-" + currentDate.Minute + "-" + currentDate.Second + ".xml", true);
                        // The file is deleted only after the copy succeeds, so a failed copy keeps
                        // the bookings.
                        File.Delete(Application.UserAppDataPath + "\\mivavelTimebooking.xml");
                        btnSync.Content = "up-to-date";
                        btnSync.IsEnabled = false;
                    }
                    catch (System.Exception)
                    {
                        System.Windows.MessageBox.Show("Could not delete mivavelTimebooking.xml. Please do this manually to prevent dublicate entries in Database. ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                    
            }
            else
            {
                System.Windows.MessageBox.Show("Can't sync. Bad data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbProjects_Loaded(object sender, RoutedEventArgs e)
        {

        }






    }
}
