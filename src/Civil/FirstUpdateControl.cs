/**
 * FirstUpdateControl: download FirstDownloadConfig from the asset server and compare it with the local copy,
 *                     to decide what this launch updates: the apk's files, the game's assetbundles, the server config.
 *                     Both are lines of key$value: the launcher (apk) version, the game version, the server config's version.
**/
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Decides what this launch must update by comparing a config of key and value lines,
    /// downloaded from the asset server, with the copy saved in the writable bundle folder. Start
    /// begins the download as text. Update waits until it ends, and on success parses both sides
    /// and sets the launcher and game-assetbundle flags, while NeedUpdateServerConfig is recomputed
    /// on each read. A failed download leaves _serverConfig null, so every flag reads false and
    /// both Refresh methods return at once. After updating, callers copy server values into the
    /// local config with RefreshAll and RefreshServerConfig, optionally saving it with this
    /// launcher's version.
    /// </summary>
    public class FirstUpdateControl : MonoBehaviour
    {
        private static readonly string LauncherVersionKey = "LauncherVersion";
        private static readonly string GameVersionKey = "GameVersion";
        private static readonly string ServerConfigVersionKey = "ServerConfigVersion";

        private AssetbundleDownloader _abDownloader = null;
        private Dictionary<string, string> _localConfig = new Dictionary<string, string>();
        private Dictionary<string, string> _serverConfig = null; // null when the download failed.
        private bool _finishedAll = false;
        private bool _updateApkVersion = false;
        private bool _needUpdateGameAB = false;

        #region properties
        public bool IsFinishedAll
        {
            get { return _finishedAll; }
        }

        // the local copy was saved by another launcher version.
        public bool IsUpdateApkVersion
        {
            get { return _updateApkVersion; }
        }

        public bool NeedUpdateGameAB
        {
            get { return _needUpdateGameAB; }
        }

        public bool NeedUpdateServerConfig
        {
            get
            {
                // This is recomputed on each read, so it changes after RefreshServerConfig: local
                // ServerConfigVersion 3 against server 4 gives true, and after the refresh both
                // are 4 and it gives false, provided the config file exists and the apk version
                // did not change.
                return _serverConfig != null && (_updateApkVersion || !File.Exists(LocalPath(LauncherConst.GameServerConfigName))
                    || ConfigValue(_localConfig, ServerConfigVersionKey) != ConfigValue(_serverConfig, ServerConfigVersionKey));
            }
        }
        #endregion

        void Start()
        {
            _abDownloader = gameObject.AddComponent<AssetbundleDownloader>();
            _abDownloader.SetDownloadParams(LauncherConst.FirstDownloadConfigFile, ABSaveMode.TextContent, true, 5.0f, null);
        }

        void Update()
        {
            // Nothing happens until the download ends either way; once _finishedAll is set, every
            // later frame returns here.
            if (_finishedAll || !(_abDownloader.IsDownloadOK || _abDownloader.IsDownloadFailed))
            {
                return;
            }

            if (_abDownloader.IsDownloadOK)
            {
                _serverConfig = ParseConfig(_abDownloader.AssetbundleContent);
                string localPath = LocalPath(LauncherConst.FirstDownloadConfigFile);
                bool hasLocalCopy = File.Exists(localPath);
                if (hasLocalCopy)
                {
                    // Without a local copy _localConfig stays empty, so ConfigValue gives null for
                    // every local key.
                    _localConfig = ParseConfig(File.ReadAllText(localPath));
                }

                // A first launch with no local copy leaves this false; only a saved copy stamped
                // with another LauncherVersion makes it true.
                _updateApkVersion = hasLocalCopy && ConfigValue(_localConfig, LauncherVersionKey) != LauncherConst.LauncherVersionNo;
                // For example, local GameVersion 1.2 against server 1.3 gives true, and with no
                // local copy it is true whatever the server says.
                _needUpdateGameAB = !hasLocalCopy || _updateApkVersion
                    || ConfigValue(_localConfig, GameVersionKey) != ConfigValue(_serverConfig, GameVersionKey);
            }
            _abDownloader.Reset();
            _finishedAll = true;

            Debug.Log(" FirstUpdateControl: update apk version " + _updateApkVersion + ", update game assetbundles " + _needUpdateGameAB
                      + ", update server config " + NeedUpdateServerConfig + ".");
        }

        // the server's config version becomes the local one.
        public void RefreshServerConfig(bool save)
        {
            if (_serverConfig == null)
            {
                return;
            }

            _localConfig[ServerConfigVersionKey] = ConfigValue(_serverConfig, ServerConfigVersionKey);
            if (save)
            {
                SaveLocalConfig();
            }
        }

        // the server's values become the local ones; the server config's version only once that config is saved (RefreshServerConfig).
        public void RefreshAll(bool save)
        {
            if (_serverConfig == null)
            {
                return;
            }

            foreach (KeyValuePair<string, string> kvp in _serverConfig)
            {
                if (kvp.Key != ServerConfigVersionKey)
                {
                    _localConfig[kvp.Key] = kvp.Value;
                }
            }
            LauncherConst.GameVersionNo = ConfigValue(_localConfig, GameVersionKey);
            if (save)
            {
                SaveLocalConfig();
            }
        }

        private void SaveLocalConfig()
        {
            // Stamping the running launcher's version on every save means the next launch's
            // IsUpdateApkVersion compares against the launcher that wrote this file.
            _localConfig[LauncherVersionKey] = LauncherConst.LauncherVersionNo;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kvp in _localConfig)
            {
                lines.Add(kvp.Key + VersionControlElement.ConnectorChar + kvp.Value);
            }

            // On a first launch the folder may not exist yet, and WriteAllLines would fail without
            // it.
            Directory.CreateDirectory(CrossPlatformAttribute.BUNDLE_REAL_PATH(false));
            File.WriteAllLines(LocalPath(LauncherConst.FirstDownloadConfigFile), lines);
            Debug.Log(" FirstUpdateControl: saved " + LocalPath(LauncherConst.FirstDownloadConfigFile) + ".");
        }

        private static string LocalPath(string fileName)
        {
            return CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + fileName + LauncherConst.TxtFilePostfix;
        }

        private static string ConfigValue(Dictionary<string, string> config, string key)
        {
            string value = null;
            // TryGetValue leaves value null on a miss, so a key missing on both sides reads as two
            // nulls, which compare equal.
            config.TryGetValue(key, out value);
            return value;
        }

        private static Dictionary<string, string> ParseConfig(string content)
        {
            Dictionary<string, string> config = new Dictionary<string, string>();
            foreach (string line in content.Split('\n'))
            {
                // The split keeps at most two parts, so a value may itself contain the connector.
                // Trim also drops the carriage return of CRLF lines, a line without the connector
                // is skipped, and a repeated key keeps its last value.
                string[] pair = line.Trim().Split(new string[] { VersionControlElement.ConnectorChar }, 2, StringSplitOptions.None);
                if (pair.Length == 2)
                {
                    config[pair[0]] = pair[1];
                }
            }
            return config;
        }
    }
}
