// Stand-in for the game's log server: keeps every upload it receives as a file.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MapServices
{
    /// <summary>Answers POST /logs: the body (a zip of one game's logs) becomes a new file in the folder.</summary>
    public class LogStore
    {
        private int _received;

        public LogStore(string folder)
        {
            Folder = folder;
        }

        /// <summary>Where the received logs are kept.</summary>
        public string Folder { get; set; }

        public (int status, string type, byte[] body) Store(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST")
            {
                return (405, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Logs are sent with POST.\n"));
            }
            Directory.CreateDirectory(Folder);
            string name = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + "_"
                + Interlocked.Increment(ref _received).ToString(CultureInfo.InvariantCulture) + (request.ContentType == "application/zip" ? ".zip" : ".log");
            using (FileStream file = File.Create(Path.Combine(Folder, name)))
            {
                request.InputStream.CopyTo(file);
            }
            return (201, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(name + "\n"));
        }
    }
}
