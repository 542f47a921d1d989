/*
 * Lists recorded bookings of work time. The constructor binds the list view to an in-memory list
 * and then reads mivavelTimebooking.xml from the user's application data folder. Each timebooking
 * element becomes a record holding its project, task, start and end times and computed duration.
 * If the file is absent, the list stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using MahApps.Metro.Controls;

using System.IO;
using System.Xml.Linq;
using System.Windows.Controls;

namespace WpfTimebooking {
    /// <summary>
    /// Interaction logic for Timebookings.xaml
    /// </summary>
    public partial class Timebookings : MetroWindow {
        private List<Timebooking> TimebookingList = new List<Timebooking>();

        public Timebookings() {
            InitializeComponent();
            lsvTimebookings.ItemsSource = TimebookingList;
            loadTimebookingsXML();
        }

        private class Timebooking {
            public int ProjectId { get; set; }
            public string ProjectName { get; set; }
            public int TaskId { get; set; }
            public string TaskName { get; set; }
            public DateTime Starttime { get; set; }
            public DateTime Endtime { get; set; }

            public TimeSpan WorkedTime { get; set; }

            /// <summary>
            /// Drops everything below whole seconds. A start at 08:00:00.000 and an end at
            /// 09:30:15.750 give 1:30:15.
            /// </summary>
            public void getWorkedTime() {
                TimeSpan elpasedTime = Endtime - Starttime;
                WorkedTime = new TimeSpan(elpasedTime.Days, elpasedTime.Hours, elpasedTime.Minutes, elpasedTime.Seconds);
            }
        }

        /// <summary>
        /// An element that lacks a child gives a null reference here. A non-numeric id or a time in
        /// a different shape throws from the conversion. Either way the error escapes the
        /// constructor.
        /// </summary>
        private void loadTimebookingsXML() {
            if (File.Exists(System.Windows.Forms.Application.UserAppDataPath + "\\mivavelTimebooking.xml")) {
                var xml = from c in XElement.Load(System.Windows.Forms.Application.UserAppDataPath + "\\mivavelTimebooking.xml").Elements("timebooking")
                          select c;

                // Times must match exactly: a four-digit year, month and day, each followed by a
                // dot, then a space and a 24-hour time.
                string dateTimeFormat = "yyyy.MM.dd. HH:mm:ss";
                // In .NET custom formats, ':' stands for the culture's time separator, so parsing
                // follows the current culture's setting rather than a literal colon.
                var customCulture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name);

                foreach (var node in xml) {

                    Timebooking tb = new Timebooking();
                    tb.ProjectId = Convert.ToInt32(node.Element("projectid").Value);
                    tb.ProjectName = node.Element("projectname").Value;
                    tb.TaskId = Convert.ToInt32(node.Element("taskid").Value);
                    tb.TaskName = node.Element("taskname").Value;
                    tb.Starttime = DateTime.ParseExact(node.Element("starttime").Value, dateTimeFormat, customCulture);
                    tb.Endtime = DateTime.ParseExact(node.Element("endtime").Value, dateTimeFormat, customCulture);
                    // WorkedTime is derived only at load time and is not recomputed if Starttime
                    // or Endtime change later.
                    tb.getWorkedTime();

                    System.Console.WriteLine(tb.Starttime);
                    TimebookingList.Add(tb);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
