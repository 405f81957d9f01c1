/**
 * LuaScriptLoader: load all assetbundle which was about "Lua" folder. including lua script and other assets except texture, shader and mesh.
                           before game start to run.
**/

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Lists every Lua bundle from the version data, taken either from the updater's cache or from
    /// the local version bundle. Finishes once listed, or at once when nothing is on disk.
    /// </summary>
    public class LuaScriptLoader : MonoBehaviour 
    {
        /// <summary>
        /// Static so the list stays readable after the launcher object is destroyed.
        /// </summary>
        private static Dictionary<string, VersionControlElement> _luaAB = new Dictionary<string, VersionControlElement>();
        public static Dictionary<string, VersionControlElement> LuaAssetBundle
        {
            get
            {
                return _luaAB;
            }
        }

        private AssetbundleUpdater _abUpdater = null;
        public AssetbundleUpdater ABUpdater
        {
            set { _abUpdater = value; }
        }

        private bool _isFinished = false;
        public bool IsFinished
        {
            get { return _isFinished; }
        }
        
        private Dictionary<string, VersionControlElement> _latestABCache = null;
        
        private AssetBundle _versionControlAB = null;

        // Use this for initialization
        void Start() 
        {
            // Prefers the updater's in-memory cache. Otherwise the local version bundle is loaded
            // by coroutine and parsed in Update.
            if (LauncherConst.UpdateMode)
            {
                // if we start game update procedure, we must reload latest abCache.
                if (_abUpdater.LatestABCacheDict != null && _abUpdater.LatestABCacheDict.Count > 0)
                {
                    _latestABCache = _abUpdater.LatestABCacheDict;
                }
                else // load latest abCache from local.
                {
                    LoadAssetbundle(LauncherConst.VersionFile);
                }
            }
            else
            {
                _isFinished = true; // no need update, and ignore to load lua script assetbundles.
            }
        }
        
        // Update is called once per frame
        void Update() 
        {
            // ABUpdater must be set. GameLauncher assigns it immediately after AddComponent.
            if (_isFinished || _abUpdater == null)
            {
                return;
            }
            
            // wait for version control AB or abCache dictionary.
            if (_versionControlAB == null && _latestABCache == null)
            {
                // Waits for the coroutine to deliver the version bundle.
                return;
            }

            // initialize _luaAB dictionary.
            if (_luaAB == null)
            {
                _luaAB = new Dictionary<string, VersionControlElement>();
            }
            _luaAB.Clear(); // start afresh: a loader that ran before in this session left its list here.

            // Only the bundle path needs parsing. A cache taken from the updater is used as is.
            if (_latestABCache == null)
            {
                _latestABCache = new Dictionary<string, VersionControlElement>();
                _abUpdater.ParseVersionFile(_versionControlAB, ref _latestABCache);
            }

			foreach (KeyValuePair<string, VersionControlElement> kvp in _latestABCache)
			{
				// Both prefixes are required. "Lua/" with the slash rejects export paths such as
				// "Luax/a".
				if( kvp.Key.StartsWith ("Lua") && kvp.Value.ExportRelativePath.StartsWith("Lua/"))
				{
					_luaAB.Add(kvp.Key, kvp.Value);
				}
			}

            // clear version_control.
            if (_versionControlAB != null)
            {
                // Unload(true) also frees assets loaded from the bundle. The parsed dictionary
                // holds everything used afterwards.
                _versionControlAB.Unload(true);
                _versionControlAB = null;
            }

            Debug.Log (string.Format (" Find total {0} lua asset bundle.", LuaAssetBundle.Count));

            // lua assetbundle: we have done its mission: load all lua script assets.
            _isFinished = true;
        }

        private void LoadAssetbundle(string localABPath)
        {
            StartCoroutine(LoadLocalAB(localABPath));
        }

        private IEnumerator LoadLocalAB(string localPath)
        {
            if (String.IsNullOrEmpty(localPath))
            {
                yield return null;
            }

            // START LOAD WORK.
            // local downloaded file.
            string path = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + localPath + LauncherConst.AssetbundlePostfix;
            // With no local version bundle there is nothing to list, so the step ends with an
            // empty list.
            if (!File.Exists(path))
            {
                _isFinished = true; // nothing downloaded yet, so no lua assetbundle to list.
                yield break;
            }
            string url = CrossPlatformAttribute.BUNDLE_FILE_URL(false) + localPath + LauncherConst.AssetbundlePostfix;

            WWW www = new WWW(url);
            while (!www.isDone)
            {
                yield return null;
            }

            // An exception here ends the coroutine. _versionControlAB stays null and Update keeps
            // waiting.
            if (www.error != null)
            {
                string error = www.error;
                www.Dispose ();
                www = null;

                throw new Exception("can't load " + url + " from local, and Error is " + error);
            }

            _versionControlAB = www.assetBundle;
            www.Dispose ();
            www = null;
        }
    }
}
