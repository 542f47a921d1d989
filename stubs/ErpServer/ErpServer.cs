// Stands in for the company's ERP server, which can't be had here. It answers the two addresses
// the program uses: windowsValidate.do (login page, login with projects and tasks) and
// TimebookingAppServlet (upload of the bookings file). Users, projects and tasks come from
// erpdata.xml; accepted bookings are appended to bookings.txt beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace ErpServer {
    public class ErpServer {
        private const string LoginPage = "<html><body><form name=\"loginForm\" method=\"post\" action=\"windowsValidate.do\">"
            + "<input name=\"UserTO.userName\" /><input name=\"UserTO.userPassword\" type=\"password\" /></form></body></html>";
        private const string SessionCookie = "ERPSESSION";

        private readonly HttpListener listener = new HttpListener();
        private readonly XElement data;
        private readonly string bookingsFile;
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public ErpServer(string prefix, string dataFile) {
            data = XElement.Load(dataFile);
            bookingsFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "bookings.txt");
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args) {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            ErpServer server = new ErpServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "erpdata.xml"));
            server.Start();
            Console.WriteLine("ERP server stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start() {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() {
            listener.Close();
        }

        /// <summary>
        /// Answers one request at a time on the listener's thread.
        /// </summary>
        private void Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                string answer;
                try {
                    answer = Answer(context);
                } catch (Exception e) {
                    context.Response.StatusCode = 500;
                    answer = e.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerContext context) {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (path.EndsWith("/windowsValidate.do")) {
                if (request.HttpMethod != "POST") {
                    return LoginPage;
                }
                var form = HttpUtility.ParseQueryString(body);
                string user = form["UserTO.userName"];
                bool known = data.Element("users").Elements("user")
                    .Any(u => (string)u.Attribute("name") == user && (string)u.Attribute("password") == form["UserTO.userPassword"]);
                if (!known) {
                    return LoginPage;
                }
                string session = Guid.NewGuid().ToString("N");
                sessions[session] = user;
                context.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + session + "; Path=/");
                context.Response.ContentType = "text/xml; charset=utf-8";
                return new XDeclaration("1.0", "utf-8", null) + "\n"
                    + new XElement("mivavel", data.Element("projects"), data.Element("tasks"));
            }
            if (path.EndsWith("/TimebookingAppServlet") && request.HttpMethod == "POST") {
                Cookie cookie = request.Cookies[SessionCookie];
                string user;
                if (cookie == null || !sessions.TryGetValue(cookie.Value, out user)) {
                    return "not logged in";
                }
                List<string> bookings;
                try {
                    bookings = XElement.Parse(body).Elements("timebooking").Select(b => ReadBooking(user, b)).ToList();
                } catch (Exception) {
                    return "bad data";
                }
                File.AppendAllLines(bookingsFile, bookings);
                bookings.ForEach(Console.WriteLine);
                return "success";
            }
            context.Response.StatusCode = 404;
            return "not found";
        }

        /// <summary>
        /// One booking as a tab-separated line; throws when its ids are not those of a known
        /// project and task or its times are not in the program's "yyyy.MM.dd. HH:mm:ss" form.
        /// </summary>
        private string ReadBooking(string user, XElement booking) {
            int projectId = int.Parse((string)booking.Element("projectid"));
            int taskId = int.Parse((string)booking.Element("taskid"));
            if (!data.Element("projects").Elements("project").Any(p => (int)p.Element("projectid") == projectId)
                || !data.Element("tasks").Elements("task").Any(t => (int)t.Element("taskid") == taskId)) {
                throw new FormatException("unknown project or task");
            }
            string format = "yyyy.MM.dd. HH:mm:ss";
            DateTime start = DateTime.ParseExact((string)booking.Element("starttime"), format, CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact((string)booking.Element("endtime"), format, CultureInfo.InvariantCulture);
            return string.Join("\t", user, projectId, (string)booking.Element("projectname"), taskId,
                (string)booking.Element("taskname"), start.ToString(format), end.ToString(format));
        }
    }
}
