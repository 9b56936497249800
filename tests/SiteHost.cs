/*
 * Hosts the example site for tests in a separate ASP.NET application domain. Create copies the
 * example folder and the test build's DLLs into a fresh temporary folder and starts the host
 * there. Run executes a delegate inside that domain, where the site's static state lives. Send
 * pushes one request through HttpRuntime and waits for it to end. Response is serializable and
 * SiteHost is a MarshalByRefObject so that results and calls cross the domain boundary.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CysaRix.CalendarPro.Tests
{
    [Serializable]
    public class Response
    {
        public int Status;
        public string Location;
        public string Body;
    }

    /// <summary>
    /// The example site, laid out anew in a temporary folder with the built assemblies and run
    /// in-process by ASP.NET: requests go through HttpRuntime, code runs in the site's domain.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public static SiteHost Create()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs four folders from the test output folder to find the example folder, so this
            // depends on where the build puts the test binaries.
            string site = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "example"));
            string dir = Path.Combine(Path.GetTempPath(), "calendarpro-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(site, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, file.Substring(site.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            foreach (string file in Directory.GetFiles(bin, "*.dll"))
                File.Copy(file, Path.Combine(dir, "bin", Path.GetFileName(file)), true);
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", dir);
        }

        /// <summary>
        /// A null lease never expires, so the proxy that the test fixture holds stays usable across
        /// all tests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The delegate runs in the site's domain, so it must be serializable and its result must
        /// cross the domain boundary.
        /// </summary>
        public T Run<T>(Func<T> code)
        {
            return code();
        }

        /// <summary>A GET, or a POST of the url-encoded form where one is given.</summary>
        public Response Send(string path, string query, string form, string referer)
        {
            StringWriter output = new StringWriter();
            Request request = new Request(path.TrimStart('/'), query, output, form, referer);
            // The wait on Done, which EndOfRequest sets, keeps the output from being read before
            // the response is finished.
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            return new Response { Status = request.Status, Location = request.Location, Body = output.ToString() };
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string referer;
            private readonly string path;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Status;
            public string Location;

            public Request(string page, string query, TextWriter output, string form, string referer)
                : base(page, query, output)
            {
                // A null form means GET. The form is sent as ASCII bytes, so callers must
                // URL-encode it first.
                body = form == null ? null : Encoding.ASCII.GetBytes(form);
                this.referer = referer;
                path = "/" + page;
            }

            public override string GetUriPath()
            {
                return path;
            }

            public override string GetFilePath()
            {
                return path;
            }

            public override string GetPathInfo()
            {
                return string.Empty;
            }

            public override string GetHttpVerbName()
            {
                return body == null ? "GET" : "POST";
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    // Content type and length are reported only for a POST, so the runtime reads
                    // the preloaded body as form fields.
                    case HeaderContentType: return body == null ? null : "application/x-www-form-urlencoded";
                    case HeaderContentLength: return body == null ? null : body.Length.ToString();
                    case HeaderReferer: return referer;
                    default: return base.GetKnownRequestHeader(index);
                }
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Only the Location header is kept, for checking redirects; every other response
                // header is dropped.
                if (index == HeaderLocation)
                    Location = value;
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }
}
