/*
 * Runs the launcher's update steps one at a time on a fresh Host, each by adding its component and
 * running frames until it reports finished. Between runs the tests change served or local files.
 * They then check what the next decision, download or saved file shows, including the confirm
 * window a failed download opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Civil;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    [Fact]
    public void DecidesFromTheServersAndTheLocalConfig()
    {
        Host.Start();
        FirstUpdateControl first = Host.Decide();
        // A fresh persistent folder needs game bundles and server config but no new apk.
        Assert.Equal(new[] { false, true, true }, new[] { first.IsUpdateApkVersion, first.NeedUpdateGameAB, first.NeedUpdateServerConfig });

        first.RefreshServerConfig(false);
        first.RefreshAll(true);
        File.WriteAllText(Host.Local + "Config.release.txt", "config");
        // With the refresh calls made and a local config present, the same served versions ask for
        // nothing.
        FirstUpdateControl same = Host.Decide();
        Assert.Equal(new[] { false, false, false }, new[] { same.IsUpdateApkVersion, same.NeedUpdateGameAB, same.NeedUpdateServerConfig });

        File.WriteAllText(Host.Content + "FirstDownloadConfig.assetbundle", "LauncherVersion$1.0.0.0\nGameVersion$0.5.0.2\nServerConfigVersion$1");
        FirstUpdateControl newer = Host.Decide();
        Assert.Equal(new[] { false, true, false }, new[] { newer.IsUpdateApkVersion, newer.NeedUpdateGameAB, newer.NeedUpdateServerConfig });
    }

    [Fact]
    public void ServerConfigIsSavedOnlyWhenNeeded()
    {
        Host.Start();
        FirstUpdateControl ctrl = Host.Decide();
        RunGameServerControl(ctrl);
        Assert.Equal(File.ReadAllText(Host.Content + "Config.release.assetbundle"), File.ReadAllText(Host.Local + "Config.release.txt"));

        File.WriteAllText(Host.Local + "Config.release.txt", "kept");
        ctrl = Host.Decide();
        Assert.False(ctrl.NeedUpdateServerConfig);
        RunGameServerControl(ctrl);
        Assert.Equal("kept", File.ReadAllText(Host.Local + "Config.release.txt"));

        File.WriteAllText(Host.Content + "FirstDownloadConfig.assetbundle", "LauncherVersion$1.0.0.0\nGameVersion$0.5.0.1\nServerConfigVersion$2");
        // A higher ServerConfigVersion alone is enough to need the config again.
        Assert.True(Host.Decide().NeedUpdateServerConfig);

        // a failed download goes on with the local config, and tries again next time.
        LoadAssets.LoadAndInstantiateGameObject(LauncherConst.UICamRoot2DPath);
        File.Delete(Host.Content + "Config.release.assetbundle");
        ctrl = Host.Decide();
        RunGameServerControl(ctrl);
        ctrl.RefreshAll(true);
        Assert.Equal("kept", File.ReadAllText(Host.Local + "Config.release.txt"));
        // Even after RefreshAll, the failed step leaves the local file alone and keeps the update
        // pending for the next decision.
        Assert.True(Host.Decide().NeedUpdateServerConfig);
    }

    private static void RunGameServerControl(FirstUpdateControl ctrl)
    {
        // The component is added to the decision's own object and linked to it before any frame
        // runs, then run until it reports finished.
        GameServerControl server = ctrl.gameObject.AddComponent<GameServerControl>();
        server.FirstUpdateCtrl = ctrl;
        Host.RunUntil(() => server.IsFinishedAll);
    }

    [Fact]
    public void FailedDownloadOpensTheConfirmWindow()
    {
        Host.Start();
        LauncherAssetLoader.LoadTextContents();
        LauncherConst.Language = LanguageType.TraditionalChinese;
        LoadAssets.LoadAndInstantiateGameObject(LauncherConst.UICamRoot2DPath);
        File.Delete(Host.Content + "FirstDownloadConfig.assetbundle");

        FirstUpdateControl ctrl = Host.Decide();
        // Without the first-download config every decision is false, and the failure prompt
        // appears in the chosen language.
        Assert.Equal(new[] { false, false, false }, new[] { ctrl.IsUpdateApkVersion, ctrl.NeedUpdateGameAB, ctrl.NeedUpdateServerConfig });
        GameObject window = GameObject.Find("ConfirmWindow");
        Assert.Equal("資源下載失敗，是否繼續？", window.transform.FindChild("Content").gameObject.GetComponent<UILabel>().text);
        Click(window, "ConfirmBtn");
        Assert.Null(GameObject.Find("ConfirmWindow"));
        Assert.False(Engine.QuitRequested);

        // A second failed decision opens the window again; cancelling it asks the engine to quit.
        Host.Decide();
        Click(GameObject.Find("ConfirmWindow"), "CancelBtn");
        Assert.True(Engine.QuitRequested);

        // an error other than 403 or 404 is tried again a few times, then fails the same way.
        IWebProxy proxy = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1"); // nothing answers there
        // The proxy is static and shared with later tests, so it is restored even if this check
        // fails.
        try
        {
            Assert.False(Host.Decide().NeedUpdateGameAB);
        }
        finally
        {
            HttpClient.DefaultProxy = proxy;
        }
        // With no answer at all, the decision ends the same way: no game bundles and a confirm
        // window.
        Assert.NotNull(GameObject.Find("ConfirmWindow"));
    }

    private static void Click(GameObject window, string button)
    {
        GameObject buttonGo = window.transform.FindChild(button).gameObject;
        // Calls the button's listener directly, then runs a frame so that a window destroyed at
        // end of frame is gone before the next Find.
        UIEventListener.Get(buttonGo).onClick(buttonGo);
        Engine.RunFrame(1f / 30f);
    }

    [Fact]
    public void CSharpLoaderLoadsTheNineAssemblies()
    {
        Host.Start();
        Func<string, int> loaded = name => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == name);
        // Counts are taken first because earlier tests may have loaded the same assemblies; each
        // must gain exactly one copy.
        int[] before = LauncherConst.CSharpDLLArray.Select(loaded).ToArray();
        CSharpLoader loader = new GameObject(LauncherConst.CSharpLoaderName).AddComponent<CSharpLoader>();
        Host.RunUntil(() => loader.IsFinishedAll);

        Assert.Equal(before.Select(count => count + 1), LauncherConst.CSharpDLLArray.Select(loaded));
        GameObject entry = GameMainEntry.GetInstance().gameObject;
        Assert.Contains(Host.PalMainLoopTypes(), type => entry.GetComponent(type) != null);
    }

    [Fact]
    public void CSharpLoaderCountsAFailedDownloadAsDone()
    {
        Host.Start();
        LoadAssets.LoadAndInstantiateGameObject(LauncherConst.UICamRoot2DPath);
        File.Delete(Host.Content + "Assembly/Network.assetbundle");
        CSharpLoader loader = new GameObject(LauncherConst.CSharpLoaderName).AddComponent<CSharpLoader>();
        // A missing assembly bundle still lets the loader finish, with a confirm window open.
        Host.RunUntil(() => loader.IsFinishedAll);
        Assert.NotNull(GameObject.Find("ConfirmWindow"));
    }

    [Fact]
    public void DownloadsWithoutWWW()
    {
        Host.Start();
        GameObject go = new GameObject("Downloads");
        Func<string, ABSaveMode, AssetbundleDownloader> download = (name, mode) =>
        {
            AssetbundleDownloader downloader = go.AddComponent<AssetbundleDownloader>();
            // All four downloaders sit on one object, each with its own bundle and save mode, and
            // run together.
            downloader.SetDownloadParams(name, mode, false);
            return downloader;
        };
        AssetbundleDownloader toFile = download("Lua/main", ABSaveMode.ToFile);
        AssetbundleDownloader text = download("Config.release", ABSaveMode.TextContent);
        AssetbundleDownloader memory = download("UI/login", ABSaveMode.InMemory);
        AssetbundleDownloader missing = download("UI/none", ABSaveMode.ToFile);
        Host.RunUntil(() => toFile.IsDownloadOK && text.IsDownloadOK && memory.IsDownloadOK && missing.IsDownloadFailed);

        Assert.Equal(File.ReadAllText(Host.Content + "Lua/main.assetbundle"), File.ReadAllText(Host.Local + "Lua/main.assetbundle"));
        Assert.Equal(File.ReadAllText(Host.Content + "Config.release.assetbundle"), text.AssetbundleContent);
        // The in-memory bundle's main asset holds the served bytes, and the failed download leaves
        // no local file.
        Assert.Equal(File.ReadAllBytes(Host.Content + "UI/login.assetbundle"), (memory.ABInMemory.mainAsset as TextAsset).bytes);
        Assert.False(File.Exists(Host.Local + "UI/none.assetbundle"));
    }
}
