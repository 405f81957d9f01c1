/**
 * Host: the engine's host for the tests. One asset-server stand-in for the run, reached through the proxy as
 * http_proxy does; each test starts the engine anew on a fresh copy of the served content and persistent folder.
**/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Civil;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Host
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Environment.ProcessId);
    public static readonly string Content = Folder + "/served/Civil/Android/v20161215/";

    static Host()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        new AssetServer(Folder + "/served/", port);
        HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    public static string Local
    {
        get { return CrossPlatformAttribute.BUNDLE_REAL_PATH(false); }
    }

    // the engine anew, the content as the build serves it, nothing downloaded yet.
    public static void Start()
    {
        Engine.Restart();
        SDK.AndroidPlugin.Instance.Updating = false;
        LauncherConst.Language = LanguageType.SimpleChinese;
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
        foreach (string file in Directory.GetFiles(AssetServer.DefaultRoot, "*", SearchOption.AllDirectories))
        {
            string copy = Folder + "/served/" + Path.GetRelativePath(AssetServer.DefaultRoot, file);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Application.persistentDataPath = Folder + "/persistent";
    }

    public static void RunUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 3000 && !done(); frame++)
        {
            Engine.RunFrame(1f / 30f);
            Thread.Sleep(1);
        }
        Assert.True(done(), "not done after 3000 frames");
    }

    // a new launch, as the example starts it.
    public static GameObject NewLauncher()
    {
        Engine.Restart();
        GameObject go = new GameObject("GameLauncher");
        go.AddComponent<GameLauncher>();
        return go;
    }

    public static void Launch()
    {
        NewLauncher();
        RunUntil(() => Engine.QuitRequested);
    }

    public static FirstUpdateControl Decide()
    {
        FirstUpdateControl ctrl = new GameObject("FirstUpdate").AddComponent<FirstUpdateControl>();
        RunUntil(() => ctrl.IsFinishedAll);
        return ctrl;
    }

    public static string CaptureLog(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    // the game's main loop types of every PalMain assembly that a test loaded.
    public static Type[] PalMainLoopTypes()
    {
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Civil.PalMainLoop")).Where(t => t != null).ToArray();
    }
}
