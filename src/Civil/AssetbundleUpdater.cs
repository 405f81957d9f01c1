/*
 * Brings local assetbundles up to date with the game asset server through a per-frame state
 * machine. It waits for Wi-Fi, then downloads the remote version bundle into memory with an
 * AssetbundleDownloader kept at index 0 of the downloader list. Each remote entry's timestamp is
 * compared with the local version file, and new or newer entries are marked. Marked bundles are
 * downloaded to files by up to four more downloaders on a shared GameObject; the rest are queued
 * and handed to downloaders as they finish. When only the version downloader remains, the version
 * file is saved if nothing failed, everything is torn down, and the state becomes Successful.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// assetbundle updater: check the latest bundle version and update from server.
/// ( mono behaviour )
/// </summary>

namespace Civil
{
	// 总的状态，包括总的版本对比，更新，下载，安装以及检查重试更新等操作
	public enum ABUpdateState
	{
		// 检查版本信息协议
		None = 0,
		CheckNetworkType,
		UpdateVersionFile,
		CheckVersionDetail,
		/// <summary>
		/// Marked bundles are being downloaded; UpdateABProcess polls the downloaders every frame
		/// in this state.
		/// </summary>
		UpdateAB,
		Successful,
		Failed,
	};

	/// <summary>
	/// 处理加载Assetbundle的逻辑
	/// </summary>
	public class AssetbundleUpdater : MonoBehaviour
	{
		/// <summary>
		/// 加载所有Assetbundle的流程
		/// none --> check update ---> update file ---> update assetbundles ---> finish
		///  |                                              <---------->
		///  |                                               error retry
		/// normal finish
		/// </summary>

		int _totalUpdateABCount;
		/// <summary>
		/// Incremented once per downloader that reaches Success or Failed; divided by
		/// _totalUpdateABCount to report progress.
		/// </summary>
		int _finishedDownloadABCount;
		bool _anyDownloadFailed; // a failed download keeps the old version file, so its assetbundles are updated again next time.
		/// <summary>
		/// The limit includes the version downloader at index 0, so at most four bundle downloads
		/// run at once.
		/// </summary>
		const int MaxABDownloaders = 5; // 最多使用多少个下载 assetbundle的实例(一份下载线程)来下载 assetbundle
		/// <summary>
		/// Starting timeout per attempt for each bundle downloader, which doubles it after every
		/// timeout.
		/// </summary>
		const float MaxDownloadTimeout = 30f;

		//state machine
		ABUpdateState    _currState;

		AssetBundle    _versionAB;
		byte[]         _versionABBytes; // version AB 保存到本地的内容, 用于持久化
		/// <summary>
		/// Remote version entries keyed by GUID; IsNeedUpdate on each entry marks the bundles to
		/// fetch.
		/// </summary>
		Dictionary<string, VersionControlElement> _latestABCacheDict;
		string         _bundleVersionLocalPath;
		string         _assetServerUrlRoot = LauncherConst.GameAssetServerURLRoot;
		string         _configUrlBase = LauncherConst.GameAssetServerURLRoot;

		FirstUpdateControl _firstUpdateCtrl;
		GameObject 		_abUpdateRootGo;
		List<AssetbundleDownloader> _abDownloaderList = new List<AssetbundleDownloader>();  // 一个下载 assetbundle 的实例(一份下载线程)
		Queue<string>     _allNeedUpdateABQueue;

		#region properties
		public bool IsFinished
		{
			get { return _currState == ABUpdateState.Successful; }
		}

		public bool IsAnyDownloadFailed
		{
			get { return _anyDownloadFailed; }
		}

		public Dictionary<string, VersionControlElement> LatestABCacheDict
		{
			get { return _latestABCacheDict; }
		}

		public FirstUpdateControl FirstUpdateCtrl
		{
			set { _firstUpdateCtrl = value; }
		}
		#endregion

		void Awake()
		{
		}


		/// <summary>
		/// _firstUpdateCtrl must be set first. When it reports no update needed, the state jumps to
		/// Successful and nothing is created. Otherwise any earlier root object is destroyed, and a
		/// fresh one hosts all downloader components so they can be destroyed together.
		/// </summary>
		private void Init()
		{
			if(!_firstUpdateCtrl.NeedUpdateGameAB)
			{
				ChangeState(ABUpdateState.Successful);
				return;
			}

			if(null != _abUpdateRootGo)
			{
				GameObject.Destroy(_abUpdateRootGo);
			}
			_abUpdateRootGo = new GameObject("AssetbundleUpdater");
			_abDownloaderList.Clear();
			Debug.Log("-------------Game Asset Server Url is ---------------" + _assetServerUrlRoot);

			_latestABCacheDict = new Dictionary<string, VersionControlElement>();
			_totalUpdateABCount = 0;
			_finishedDownloadABCount = 0;
			_allNeedUpdateABQueue = new Queue<string>();
			_bundleVersionLocalPath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.BundleVersionFile;
		}

		// Use this for initialization
		void Start () 
		{
			this.Init();
		}// Start
		
		// Update is called once per frame
		void Update ()
		{
			switch (_currState) 
			{
				case ABUpdateState.None:
				// Without a local version file and with update mode off, no bundles are updated.
				if(File.Exists(_bundleVersionLocalPath) || LauncherConst.UpdateMode)
				{
					this.ChangeState(ABUpdateState.CheckNetworkType);
				}
				else
				{
					Debug.Log(" AssetbundleUpdater: dont need update assetbundle now.");
					this.ChangeState(ABUpdateState.Successful);
				}
				break;

				case ABUpdateState.CheckNetworkType:
					// Stays in this state, rechecking every frame, until the network type is
					// Wi-Fi.
					if(NetType.WIFI == NetworkType.CheckNetworkType())
					{
						this.ChangeState(ABUpdateState.UpdateVersionFile);
					}
					else
					{
	
					}
				break;
				
				case ABUpdateState.UpdateVersionFile:
					this.UpdateDownloadVersionFile();
				break;
				
				// Waits while the CalcNeedUpdateAssets coroutine runs; that coroutine changes the
				// state itself.
				case ABUpdateState.CheckVersionDetail:
				break;
				
				case ABUpdateState.UpdateAB:
					this.UpdateABProcess();
				break;
				
				case ABUpdateState.Successful:
				break;
				
				case ABUpdateState.Failed:
				break;
				
				default:
				break;
			}
		}

		// run time change state
		private void ChangeState(ABUpdateState state)
		{
			_currState = state;
			if(state == ABUpdateState.UpdateVersionFile)
			{
				this.DownloadVersionFile();
			}
			else if(state == ABUpdateState.CheckVersionDetail)
			{
				StartCoroutine(CalcNeedUpdateAssets());
			}
			else if(state == ABUpdateState.UpdateAB)
			{
				InitABDownloader();
			}
			else if(state == ABUpdateState.Successful)
			{
			} 
		}

		// 第一步： 下载所有 Assetbundle 的版本信息
		// download all avaliable assets version informations.
		private void DownloadVersionFile()
		{
			// Loaded InMemory so the bundle can be parsed and its raw bytes copied later. As the
			// first list entry, it is the downloader that later steps find at index 0.
			AssetbundleDownloader abDownloader = _abUpdateRootGo.AddComponent<AssetbundleDownloader>();
			Debug.Log(" UpdateVersionFile: download  from " + _assetServerUrlRoot + LauncherConst.BundleVersionFile);
			abDownloader.SetDownloadParams(LauncherConst.VersionFile, ABSaveMode.InMemory, true, 5f, null);
			_abDownloaderList.Add(abDownloader);
		}

		// 保存一些需要保存在本地的文件，目前只有 VersionControl.conf 文件
		private void SaveVersionControlFile(byte [] abBytes)
		{
			if(null == abBytes)
			{
				return;
			}
			// keep version file to local
			string versionFilePath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.BundleVersionFile;
			File.WriteAllBytes(versionFilePath, abBytes);
			Debug.Log(" SaveVersionControlFile: save file to " + versionFilePath);
		}

		// 第一步: 更新下载 assetbunles目录索引
		private void UpdateDownloadVersionFile()
		{
			// Index 0 is the version downloader added by DownloadVersionFile.
			AssetbundleDownloader abDownloader = _abDownloaderList[0];
			if(abDownloader.IsDownloadFailed)
			{
				// A failed version download ends the update without touching local bundles;
				// callers see it through IsAnyDownloadFailed.
				_anyDownloadFailed = true;
				this.ChangeState(ABUpdateState.Successful);
				return;
			}
			if(!abDownloader.IsDownloadOK)
			{
				return;
			}

			_versionAB = abDownloader.ABInMemory;
			// The bytes are copied because the downloader's WWW is disposed when the downloader is
			// reset at the end.
			_versionABBytes = new byte[abDownloader.ABInWWW.bytes.Length];
			Array.Copy( abDownloader.ABInWWW.bytes, _versionABBytes, _versionABBytes.Length);
			this.ChangeState(ABUpdateState.CheckVersionDetail);
		}

		// 第二步: 对比 AssetBundle 版本信息
		// compare VersionControl.conf between local and assetserver
		private IEnumerator CalcNeedUpdateAssets()
		{
			// 1. parse remote VersionControl.conf ---> Dictionary
			this.ParseVersionFile(_versionAB, ref _latestABCacheDict);
			// The remote entries are already parsed into _latestABCacheDict at this point, so the
			// version bundle can be unloaded.
			Debug.Log(" CalcNeedUpdateAssets: unload " + _versionAB.name + " with Unload(true)");
			_versionAB.Unload(true);
			_versionAB = null;

			// 2. parse local VersionControl.conf (if exist this file) ---> Dictionary
			if(!Directory.Exists(CrossPlatformAttribute.BUNDLE_REAL_PATH(false))) 
			{
				Directory.CreateDirectory(CrossPlatformAttribute.BUNDLE_REAL_PATH(false));
			}

			string url = null;
			string localVersionPath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.BundleVersionFile;
			// A version file in the writable bundle folder is preferred; without one, the version
			// file at BUNDLE_FILE_URL(true) is the baseline.
			if(File.Exists(localVersionPath))
			{
				url = CrossPlatformAttribute.BUNDLE_FILE_URL(false) + LauncherConst.BundleVersionFile;
			}
			else
			{
				url = CrossPlatformAttribute.BUNDLE_FILE_URL(true)  + LauncherConst.BundleVersionFile;
				Debug.Log(string.Format("CalcNeedUpdateAssets: use {0}, this should only be called at first time when install the apk version.", url));
			}

			Debug.Log(" CalcNeedUpdateAssets: load " + LauncherConst.BundleVersionFile + " from " + url + " with new www");
			WWW www = new WWW(url);
			while(!www.isDone)
			{
				yield return null;
			}
				// Failed is set here only as a marker. The block below then marks every remote
				// entry for update and moves on to UpdateAB.
				if(null != www.error)
				{
					_currState = ABUpdateState.Failed;
					Debug.LogError("can't load " + url + " from local, and Error is " + www.error);
					www.Dispose();
					www = null;
				}
				else
				{
					// parse this local VersionControl.conf into Dictionary
					AssetBundle ab = www.assetBundle;
					Dictionary<string, VersionControlElement> localBundle = new Dictionary<string, VersionControlElement>();
					this.ParseVersionFile(ab, ref localBundle);
					ab.Unload(true);
					www.Dispose();
					www = null;

					// Entries missing locally, or with a larger remote timestamp, are marked:
					// local 1001 against remote 1002 updates, while equal or older stamps do not.
					// Entries found only locally are ignored, and long.Parse throws on non-numeric
					// stamps.
					foreach(KeyValuePair<string, VersionControlElement> kvp in _latestABCacheDict)
					{
						if(!localBundle.ContainsKey(kvp.Key))
						{
							kvp.Value.IsNeedUpdate = true;
							Debug.Log(" -----> CalcNeedUpdateAssets: add [" + kvp.Value.ExportRelativePath
						              + "], [" + kvp.Value.TimeStamp
						              + "] to Update List and it is dont exist. ");
						}
						else
						{
							// update to latest
							long oldTS = long.Parse(localBundle[kvp.Key].TimeStamp);
							long newTS = long.Parse(kvp.Value.TimeStamp);
							if(oldTS < newTS)
							{
								kvp.Value.IsNeedUpdate = true;
								Debug.Log(" -----> CalcNeedUpdateAssets: update [" + kvp.Value.ExportRelativePath
						              + "], [" + kvp.Value.TimeStamp
						              + "] to Update List and old id is [" + localBundle[kvp.Key].TimeStamp + "]. ");
							}
						}
					}

					// calc the delta and add update task into a queue.
					// !!! 这里需要注意， 如果执行到这里，说明前面需要更新的列表已经构造完，不再修改！！ 修改应该都在 launcher player 里做
					this.ChangeState(ABUpdateState.UpdateAB);
				}

			if(_currState == ABUpdateState.Failed)
			{
				Debug.LogWarning(" CalcNeedUpdateAssets: doesnt exist " + localVersionPath
				          +", so need update all assetbundles from game asset server.");
				foreach(KeyValuePair<string, VersionControlElement> kvp in _latestABCacheDict)
				{
					kvp.Value.IsNeedUpdate = true;
					Debug.LogWarning(" -----> CalcNeedUpdateAssets: add all ab to update list, now add [" + kvp.Value.ExportRelativePath
				              + "], [" + kvp.Value.TimeStamp
				              + "]. ");
				}
				Debug.Log(" -----> CalcNeedUpdateAssets: add total[" + _latestABCacheDict.Count +"] to update list. ");
				this.ChangeState(ABUpdateState.UpdateAB);
			}
		}

		public void ParseVersionFile(AssetBundle ab, ref Dictionary<string, VersionControlElement> versionABDict)
		{
			// Clears the dictionary, then reads the bundle's main TextAsset line by line. Lines
			// for which CreateVersionControlElement returns null are skipped, and a repeated GUID
			// makes Dictionary.Add throw. The passed dictionary is filled in place.
			if(null == ab || null== versionABDict)
			{
				return;
			}

			versionABDict.Clear();
			TextAsset ta = ab.mainAsset as TextAsset;
			MemoryStream ms = new MemoryStream(ta.bytes);
			StreamReader sr = new StreamReader(ms);
			while(!sr.EndOfStream)
			{
				string line = sr.ReadLine();
				VersionControlElement element = VersionControlElement.CreateVersionControlElement(line);
				if(null != element)
				{
					versionABDict.Add(element.GUID, element);
				}
			}

			ms = null;
			sr = null;
		}

		private void InitABDownloader()
		{
			// Each marked bundle's old file is deleted before its download is counted. Paths
			// outside the bundle folder are skipped and left out of the count.
			AssetbundleDownloader downloader = null;
			foreach(KeyValuePair<string, VersionControlElement> kvp in _latestABCacheDict)
			{
				if(kvp.Value.IsNeedUpdate)
				{
					// remove old ab
					string absPath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + kvp.Value.ExportRelativePath + LauncherConst.AssetbundlePostfix;
					if(!IsUnderBundleRoot(absPath))
					{
						Debug.LogError(" InitABDownloader: skip [" + kvp.Value.ExportRelativePath + "], its path is outside the bundle folder.");
						continue;
					}
					if(File.Exists(absPath))
					{
						File.Delete(absPath);
					}

					_totalUpdateABCount ++;

					// With ten marked bundles and only the version downloader in the list, four
					// downloaders start and six keys are queued.
					if(_abDownloaderList.Count < MaxABDownloaders)
					{
						// a new assetbundle download instance WWW, 一份可以启动一个线程来下载 assetbundle 的实例. 
						downloader = _abUpdateRootGo.AddComponent<AssetbundleDownloader>();
						downloader.SetDownloadParams(kvp.Value.ExportRelativePath, ABSaveMode.ToFile, true,
						                             MaxDownloadTimeout);
						_abDownloaderList.Add(downloader);
					}
					else
					{
						_allNeedUpdateABQueue.Enqueue(kvp.Key);
					}
				}
			}
			if(_totalUpdateABCount <= 0)
			{
				Debug.Log("UpdateData: Nothing need update, every assetbundles are the latest.");
			}
		}

		/// <summary>
		/// Same containment check as in AssetbundleDownloader: both paths are made absolute and the
		/// file must start with the root plus a separator.
		/// </summary>
		private static bool IsUnderBundleRoot(string filePath)
		{
			string root = CrossPlatformAttribute.BUNDLE_REAL_PATH(false);
			root = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
			if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(filePath).StartsWith(root, StringComparison.Ordinal);
		}

		// 总的下载进度计算. 一旦完成强行将 MaxABDownloaders 个 downloader 也销毁掉
		private void UpdateABProcess()
		{
			// Scans from the end down to index 1, so removing finished entries does not shift
			// unvisited ones, and the version downloader at index 0 is never counted. A finished
			// downloader takes the next queued key if there is one; otherwise it is removed and
			// destroyed.
			AssetbundleDownloader abDownloader = null;
			int len = _abDownloaderList.Count;
			for (int i = len - 1; i > 0; i--) {
				abDownloader = _abDownloaderList[i];
				if (abDownloader.IsDownloadOK || abDownloader.IsDownloadFailed) {
					
					_finishedDownloadABCount ++;
					_anyDownloadFailed |= abDownloader.IsDownloadFailed;
					
					if(_allNeedUpdateABQueue.Count <= 0)
					{
						// will only one downdloader.
						_abDownloaderList.Remove(abDownloader);
						GameObject.Destroy(abDownloader);
					}
					else
					{
						// Reset succeeds here because the downloader is in Success or Failed.
						abDownloader.Reset();
						// took one from queue.
						string key = _allNeedUpdateABQueue.Dequeue();
						abDownloader.SetDownloadParams(_latestABCacheDict[key].ExportRelativePath, ABSaveMode.ToFile, true,
						                               MaxDownloadTimeout);
					}
				}
			}

			// finish the assetbundle version checking.
			if(_abDownloaderList.Count > 1) 
			{
				return;
			}

			abDownloader = _abDownloaderList[0];

			// 如果下载全部的 assetbundles， 但是版本文件没有保存到本地的话， 就保存一份到本地
			if(!_anyDownloadFailed)
			{
				SaveVersionControlFile(_versionABBytes);
			}
			_versionABBytes = null;

			// Reset unloads the in-memory version bundle and disposes its WWW before the component
			// is destroyed.
			abDownloader.Reset();
			// destroy abDownloader, maybe the content is using by other objects.
			GameObject.Destroy(_abDownloaderList[0]);
			_abDownloaderList.Clear();

			GameObject.Destroy(_abUpdateRootGo);
			_abUpdateRootGo = null;

			if(null != _versionAB)
			{
				_versionAB.Unload(true);
				_versionAB = null;
			}

			ChangeState(ABUpdateState.Successful);
		}

		/// <summary>
		/// Reports progress only during UpdateAB and only when something is being downloaded.
		/// Failures count as finished, so 3 done of 12 gives 0.25.
		/// </summary>
		public bool AssetbundleUpdateRatio(out float ratio)
		{
			ratio = 0f;
			if(_currState != ABUpdateState.UpdateAB)
			{
				return false;
			}

			if(0 == _totalUpdateABCount)
			{
				return false;
			}

			ratio = (float)_finishedDownloadABCount / _totalUpdateABCount;
			return true;
		}
	}// class

}// namespace
