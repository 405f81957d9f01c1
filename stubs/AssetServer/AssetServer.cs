/**
 * AssetServer: stand-in for the game's asset server. Serves a folder over HTTP and takes proxy-form requests, so
 * the launcher's own URL reaches it when http_proxy points at this machine: a URL's path is a file's path in the folder.
**/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

public class AssetServer
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _root;

    public AssetServer(string root, int port)
    {
        _root = Path.GetFullPath(root);
        _listener.Prefixes.Add("http://*:" + port + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    // the www folder beside the project, where the build lays the game's assemblies.
    public static string DefaultRoot
    {
        get { return typeof(AssetServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServedRoot").Value; }
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context = await _listener.GetContextAsync();
            try
            {
                string path = Path.GetFullPath(Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                bool found = path.StartsWith(_root, StringComparison.Ordinal) && File.Exists(path);
                Console.WriteLine(" AssetServer: GET " + context.Request.RawUrl + " " + (found ? 200 : 404));
                if (found)
                {
                    byte[] data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    await context.Response.OutputStream.WriteAsync(data);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(" AssetServer: " + ex.Message);
            }
            context.Response.Close();
        }
    }
}
