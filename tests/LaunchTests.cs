/*
 * Drives whole launches: each test resets the engine and the served and persistent folders through
 * Host, adds a GameLauncher and runs frames until the engine asks to quit. It then compares the
 * persistent folder with the served content. Several tests launch more than once, changing served
 * files between runs to show what a later start downloads, keeps or deletes.
 */
using System.IO;
using System.Linq;
using Civil;
using UnityEngine;
using Xunit;

public class LaunchTests
{
    /// <summary>
    /// Bundle paths under both roots, without the .assetbundle ending that each check adds; the
    /// updater test expects its contents in this order.
    /// </summary>
    private static readonly string[] Bundles = { "Lua/main", "Lua/launcher", "UI/login", "UI/loading" };

    [Fact]
    public void LaunchRunsEveryStepAndEntersTheGame()
    {
        Host.Start();
        Host.NewLauncher();
        UILabel progress = null;
        Host.RunUntil(() =>
        {
            GameObject ratio = GameObject.Find("ProgressRatio");
            // The loading label goes away with the launcher, so the last one seen is kept for the
            // check after the run.
            progress = ratio != null ? ratio.GetComponent<UILabel>() : progress;
            return Engine.QuitRequested;
        });

        Assert.Equal("100.0%", progress.text);
        Assert.Null(GameObject.Find("GameLauncher"));
        GameObject entry = GameObject.Find(LauncherConst.GameMainEntryName);
        // Each run may load its own PalMain assembly, so the entry only has to carry the main loop
        // type of one of them.
        Assert.Contains(Host.PalMainLoopTypes(), type => entry.GetComponent(type) != null);
        Assert.Contains("GameVersion$0.5.0.1", File.ReadAllText(Host.Local + "FirstDownloadConfig.txt"));
    }

    [Fact]
    public void NewApkDeletesTheOldVersionFilesAndBundles()
    {
        Host.Start();
        string[] oldFiles = { "version.assetbundle", "Config.release.txt", "Old/stale.assetbundle", "FirstDownloadConfig.txt" };
        Directory.CreateDirectory(Host.Local + "Old");
        foreach (string file in oldFiles)
        {
            File.WriteAllText(Host.Local + file, "LauncherVersion$0.9.0.0\nGameVersion$0.5.0.1\nServerConfigVersion$1");
        }

        GameObject launcher = Host.NewLauncher();
        // The nested bundle is the file this run waits on; once it is gone, every listed file is
        // checked.
        Host.RunUntil(() => !File.Exists(Host.Local + "Old/stale.assetbundle"));

        Assert.True(launcher.GetComponent<FirstUpdateControl>().IsUpdateApkVersion);
        Assert.All(oldFiles, file => Assert.False(File.Exists(Host.Local + file)));
    }

    [Fact]
    public void UpdaterDownloadsNewAndNewerBundlesAndKeepsTheRest()
    {
        Host.Start();
        Host.Launch();
        string versions = File.ReadAllText(Host.Content + "version.assetbundle");
        Assert.Equal(versions, File.ReadAllText(Host.Local + "version.assetbundle"));
        foreach (string bundle in Bundles)
        {
            Assert.Equal(File.ReadAllText(Host.Content + bundle + ".assetbundle"), File.ReadAllText(Host.Local + bundle + ".assetbundle"));
            // Overwriting each local bundle marks it, so the next launch shows which bundles it
            // downloaded again.
            File.WriteAllText(Host.Local + bundle + ".assetbundle", "kept");
        }

        // a new game version whose list has one newer bundle.
        File.WriteAllText(Host.Content + "FirstDownloadConfig.assetbundle", "LauncherVersion$1.0.0.0\nGameVersion$0.5.0.2\nServerConfigVersion$1");
        // Only UI/login's stamp rises in the served list, so it alone is newer than the local
        // copy.
        versions = versions.Replace("UI/login$201612150900", "UI/login$201612160900");
        File.WriteAllText(Host.Content + "version.assetbundle", versions);
        File.WriteAllText(Host.Content + "UI/login.assetbundle", "new login panel");
        GameObject launcher = Host.NewLauncher();
        float reported = -1f;
        string log = Host.CaptureLog(() => Host.RunUntil(() =>
        {
            AssetbundleUpdater updater = launcher.GetComponent<AssetbundleUpdater>();
            float ratio;
            // reported stays -1 until the updater first answers true, then holds its last ratio.
            reported = (updater != null && updater.AssetbundleUpdateRatio(out ratio)) ? ratio : reported;
            return Engine.QuitRequested;
        }));

        Assert.Equal(0f, reported);
        Assert.DoesNotContain("Nothing need update", log);
        Assert.Equal(versions, File.ReadAllText(Host.Local + "version.assetbundle"));
        // Only UI/login, third in Bundles, is replaced; the other three keep their marker.
        Assert.Equal(new[] { "kept", "kept", "new login panel", "kept" }, Bundles.Select(b => File.ReadAllText(Host.Local + b + ".assetbundle")));
    }

    [Fact]
    public void FailedDownloadsAreTriedAgainOnTheNextStart()
    {
        Host.Start();
        string versions = File.ReadAllText(Host.Content + "version.assetbundle");
        string login = File.ReadAllText(Host.Content + "UI/login.assetbundle");
        File.Delete(Host.Content + "version.assetbundle");
        File.Delete(Host.Content + "UI/login.assetbundle");
        // The first launch finds neither the version list nor the login bundle.
        Host.Launch();

        File.WriteAllText(Host.Content + "version.assetbundle", versions);
        Host.Launch();
        Assert.Equal(File.ReadAllText(Host.Content + "Lua/main.assetbundle"), File.ReadAllText(Host.Local + "Lua/main.assetbundle"));
        // With the login bundle still missing, Lua/main is saved but the version list is not.
        Assert.False(File.Exists(Host.Local + "version.assetbundle"));

        File.WriteAllText(Host.Content + "UI/login.assetbundle", login);
        Host.Launch();
        Assert.Equal(login, File.ReadAllText(Host.Local + "UI/login.assetbundle"));
        // Once every bundle downloads, the served list is saved as well.
        Assert.Equal(versions, File.ReadAllText(Host.Local + "version.assetbundle"));
    }

    [Fact]
    public void LuaBundlesComeFromTheUpdaterOrTheSavedVersionFile()
    {
        Host.Start();
        Host.Launch();
        // After the first launch, the table holds just the two Lua bundles that were downloaded.
        Assert.Equal(new[] { "Lua_launcher", "Lua_main" }, LuaScriptLoader.LuaAssetBundle.Keys.OrderBy(k => k));

        // nothing to update: the saved list is read.
        File.AppendAllText(Host.Local + "version.assetbundle", "Lua_extra$Lua/extra$201612150900$1$1\nLua_panel$UI/panel$201612150900$1$1\n");
        Host.Launch();
        // Of the two appended lines, only Lua_extra, whose path is under Lua/, is expected in the
        // table; Lua_panel, under UI/, is not.
        Assert.Equal(new[] { "Lua_extra", "Lua_launcher", "Lua_main" }, LuaScriptLoader.LuaAssetBundle.Keys.OrderBy(k => k));
        Assert.Equal("Lua/extra", LuaScriptLoader.LuaAssetBundle["Lua_extra"].ExportRelativePath);
    }

    [Fact]
    public void LauncherWaitsWhileTheSdkUpdates()
    {
        Host.Start();
        SDK.AndroidPlugin.Instance.Updating = true;
        string log = Host.CaptureLog(() =>
        {
            Host.NewLauncher();
            for (int frame = 0; frame < 10; frame++)
            {
                Engine.RunFrame(1f / 30f);
            }
            SDK.AndroidSdkGameObject.Instance.SDKVersionCheck("sdk 2.1");
        });
        // While the SDK reports updating, ten frames pass without the 2D UI root, though the SDK
        // object starts and logs the version check.
        Assert.Contains("[sdk] AndroidSdkgameObject Init", log);
        Assert.Contains("sdk 2.1", log);
        Assert.Null(GameObject.Find(LauncherConst.UICamRoot2DName));

        SDK.AndroidPlugin.Instance.Updating = false;
        // Clearing the flag lets the launch go on until the root appears.
        Host.RunUntil(() => GameObject.Find(LauncherConst.UICamRoot2DName) != null);
    }
}
