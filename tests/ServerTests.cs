/*
 * Each test gets its own ErpServer on a free loopback port, because xUnit builds a new instance of
 * the class per test and calls Dispose after it. The tests then call the server's two addresses
 * through a CookieAwareClient. The login test deserializes the XML reply into ProjectsAndTasks and
 * compares it with erpdata.xml. The upload test logs in on the same client first, because the
 * server refuses bookings without the session cookie set at login.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace WpfTimebooking.Tests {
    /// <summary>
    /// Login and sync as Login and MainWindow do them, against the ERP server stand-in on a free
    /// loopback port.
    /// </summary>
    public class ServerTests : IDisposable {
        private readonly string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "erpdata.xml");
        private readonly ErpServer.ErpServer server;
        private readonly string frontend;

        public ServerTests() {
            // Binding port 0 lets the system choose a free port, which is read back and released
            // so the server's listener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new ErpServer.ErpServer("http://localhost:" + port + "/", dataFile);
            server.Start();
            frontend = "http://localhost:" + port + "/erpfrontend";
        }

        public void Dispose() {
            server.Stop();
        }

        private byte[] LogIn(CookieAwareClient client) {
            var parameters = new NameValueCollection();
            parameters.Add("UserTO.userName", "anna");
            parameters.Add("UserTO.userPassword", "anna-pass");
            // UploadValues posts the pair as a form body, which the server needs for a login; the
            // name and password must match a user in erpdata.xml.
            return client.UploadValues(frontend + "/windowsValidate.do", parameters);
        }

        [Fact]
        public void LoginGivesTheProjectsAndTasks() {
            string responsebody = new UTF8Encoding().GetString(LogIn(new CookieAwareClient()));
            // A refused login gives back the login form, so the form's absence shows the login was
            // accepted.
            Assert.DoesNotContain(@"name=""loginForm""", responsebody);

            XmlSerializer serializer = new XmlSerializer(typeof(ProjectsAndTasks));
            ProjectsAndTasks received = (ProjectsAndTasks)serializer.Deserialize(new StringReader(responsebody));

            XElement data = XElement.Load(dataFile);
            // Projects and tasks are compared as "id name" strings, so order, count and each pair
            // must match the file.
            Assert.Equal(data.Element("projects").Elements("project").Select(p => (int)p.Element("projectid") + " " + (string)p.Element("projectname")),
                received.projects.Select(p => p.ProjectId + " " + p.ProjectName));
            Assert.Equal(data.Element("tasks").Elements("task").Select(t => (int)t.Element("taskid") + " " + (string)t.Element("taskname")),
                received.tasks.Select(t => t.TaskId + " " + t.TaskName));
        }

        [Fact]
        public void SyncAfterLoginSucceeds() {
            CookieAwareClient client = new CookieAwareClient();
            // Without this login's cookie on the same client, the upload would be answered with
            // "not logged in".
            LogIn(client);
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            // Project 102 and task 3 must exist in erpdata.xml and the times must be in
            // "yyyy.MM.dd. HH:mm:ss" form, or the server answers "bad data".
            string bookings = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<mivavel>\n<timebooking><projectid>102</projectid><projectname>Warehouse app</projectname>"
                + "<taskid>3</taskid><taskname>Testing</taskname><starttime>2026.12.13. 09:00:00</starttime><endtime>2026.12.13. 10:15:30</endtime></timebooking></mivavel>";

            // With no method given, UploadData posts; each run appends this booking to
            // bookings.txt beside erpdata.xml.
            byte[] result = client.UploadData(new Uri(frontend + "/TimebookingAppServlet"), Encoding.UTF8.GetBytes(bookings));

            Assert.Equal("success", Encoding.UTF8.GetString(result));
        }
    }
}
