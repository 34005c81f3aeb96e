using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameUpdater.Tests
{
    /// <summary>
    /// Runs a test body in a new AppDomain (a fresh Download.Instance and fresh Globals) whose base folder,
    /// the test output folder with a trailing '/', is also the current directory, as the program's is.
    /// The body must capture nothing: it is handed to the new domain.
    /// </summary>
    static class Sandbox
    {
        public static void Run(Action body)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" };
            var domain = AppDomain.CreateDomain("engine", null, setup);
            try
            {
                domain.SetData("body", body);
                domain.DoCallBack(RunBody);
                var error = (string)domain.GetData("error");
                if (error != null) throw new Xunit.Sdk.XunitException(error);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void RunBody()
        {
            var here = AppDomain.CurrentDomain;
            Directory.SetCurrentDirectory(here.BaseDirectory);
            // What earlier runs wrote: the client's files (their Windows paths are literal names here) and settings.
            foreach (var name in Directory.GetFileSystemEntries(here.BaseDirectory).Where(n => Path.GetFileName(n).Contains('\\')))
                if (Directory.Exists(name)) Directory.Delete(name, true); else File.Delete(name);
            File.Delete(IniFiles.GetUpdaterConfigName());
            File.Delete("evil.dat");
            // Tests that are not about them keep the self-update check and the status threads off.
            Globals.selfUpdate = false;
            Globals.useLoginStatus = Globals.useGameStatus = Globals.useOnline = Globals.useAnimation = false;
            try
            {
                ((Action)here.GetData("body"))();
            }
            catch (Exception e)
            {
                here.SetData("error", e.ToString());
            }
        }

        /// <summary>The path the updater gives a listed file, such as \system\a.dat.</summary>
        public static string Client(string listed)
        {
            return AppDomain.CurrentDomain.BaseDirectory + listed.Substring(1);
        }

        public static string Log()
        {
            return File.ReadAllText(".\\DownloadLog.txt");
        }

        public static bool WaitFor(Func<bool> done, int seconds = 30)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                try
                {
                    if (done()) return true;
                }
                catch (IOException)
                {
                }
            }
            return false;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>A static HTTP server on 127.0.0.1 over a temporary folder, laid out as the update server.</summary>
    sealed class UpdateServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly string Url = "http://127.0.0.1:" + Sandbox.FreePort() + "/";

        public UpdateServer()
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                string file = _root + Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Lays out a list folder: files.xml naming each file with its MD5, and &lt;path&gt;.zip holding it,
        /// from pairs of listed path (\system\a.dat) and content.
        /// </summary>
        public void Publish(string folder, params string[] pathsAndContents)
        {
            var xml = new StringBuilder("<files>");
            for (int i = 0; i < pathsAndContents.Length; i += 2)
            {
                string path = pathsAndContents[i].Replace('\\', '/');
                byte[] md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pathsAndContents[i + 1]));
                xml.Append("<set name=\"" + pathsAndContents[i] + "\" md5=\"" + string.Concat(md5.Select(b => b.ToString("x2"))) + "\"/>");
                Zip(folder + path + ".zip", Path.GetFileName(path), pathsAndContents[i + 1]);
            }
            Write(folder + "/files.xml", xml + "</files>");
        }

        public void Zip(string path, params string[] namesAndContents)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, path)));
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(_root, path))))
            {
                for (int i = 0; i < namesAndContents.Length; i += 2)
                {
                    byte[] data = Encoding.UTF8.GetBytes(namesAndContents[i + 1]);
                    zip.PutNextEntry(new ZipEntry(namesAndContents[i]) { Size = data.Length });
                    zip.Write(data, 0, data.Length);
                }
            }
        }

        public void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, path)));
            File.WriteAllText(Path.Combine(_root, path), content);
        }

        public void Delete(string path)
        {
            File.Delete(Path.Combine(_root, path));
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_root, true);
        }
    }
}
