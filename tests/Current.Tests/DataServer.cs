/*
 * Serves a folder's files over HTTP on a free loopback port and publishes the address through the
 * process-wide CURRENT_DATA_URL variable, so the app's data requests reach it. Down points that
 * variable at an unused port instead, so loads fail. Because the variable is shared by the whole
 * process, the assembly turns off parallel test runs. Disposing closes the listener, which ends
 * the serving loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Current.Tests
{
    /// <summary>
    /// Serves a folder's files on this machine, as the README's data server serves stubs/server,
    /// and points CURRENT_DATA_URL at it.
    /// </summary>
    public sealed class DataServer : IDisposable
    {
        /// <summary>
        /// Found once, when the type is initialised, by walking up from the test binaries' folder
        /// to the first ancestor that contains stubs/server.
        /// </summary>
        public static readonly string SampleFolder = FindSampleFolder();

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public DataServer(string folder = null)
        {
            this.folder = folder ?? SampleFolder;
            // Binding to port 0 makes the OS pick a free port, which is read and released so the
            // HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // The loop runs in the background and the variable is set only after the listener has
            // started, so requests sent from then on reach a listening server.
            Task.Run(Serve);
            Environment.SetEnvironmentVariable("CURRENT_DATA_URL", Url);
        }

        public string Url { get; }

        /// <summary>
        /// Points CURRENT_DATA_URL at a port where nothing listens.
        /// </summary>
        public static void Down()
        {
            // Chooses a free port the same way but leaves nothing listening on it, so connections
            // there are refused.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("CURRENT_DATA_URL", "http://127.0.0.1:" + port);
        }

        /// <summary>
        /// Handles one request at a time. GetContextAsync throws once the listener is closed, which
        /// ends the loop.
        /// </summary>
        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The leading slash is trimmed so that Path.Combine appends the request path to
                // the folder instead of treating it as rooted; for example, "/a/b.json" maps to
                // folder/a/b.json.
                string path = Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(path))
                {
                    byte[] body = File.ReadAllBytes(path);
                    // Every file found is labelled JSON whatever its extension, and a missing file
                    // gives an empty 404.
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        private static string FindSampleFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs", "server")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs", "server");
        }

        /// <summary>
        /// CURRENT_DATA_URL is left pointing at the closed port after disposal.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }
    }
}
