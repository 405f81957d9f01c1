/*
 * Downloads one assetbundle from the game asset server and stores it according to a save mode: as
 * a file under the bundle folder, as a text file, as text in memory, or as a bundle loaded in
 * memory. SetDownloadParams arms the component in ReadyToDownload. The next Update builds the URL,
 * starts a coroutine using either Unity's WWW or HttpWebRequest, and moves to Downloading.
 * Timeouts and WWW errors send the state back to ReadyToDownload so Update starts over, with the
 * timeout doubled and a shared retry counter decremented. Callers poll IsDownloadOK and
 * IsDownloadFailed, read the result properties, and may call Reset to reuse the component.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Net;

namespace Civil
{
	/// <summary>
	/// Reset relies on ReadyToDownload and Downloading being adjacent in this order; Success and
	/// Failed are the end states that callers poll for.
	/// </summary>
	public enum DownloadState 
	{
		None = 0,
		ReadyToDownload,
		Downloading,
		Success,
		Failed,
	}

	/// <summary>
	/// 下载一个 assestbundle， 并存储在本地
	/// </summary>
	public class AssetbundleDownloader : MonoBehaviour 
	{
		/// <summary>
		/// Starting timeout for one attempt. Each timeout doubles it, capped at 500 seconds: 5, 10,
		/// 20, 40, 80, 160.
		/// </summary>
		const float MaxDownloadingTimeOut = 5f; // 单位为 sec
		/// <summary>
		/// The counter starts here and the whole download fails once it drops below zero. Going 5,
		/// 4, 3, 2, 1, 0 and then -1 means six attempts when each failure decrements it once.
		/// </summary>
		const int   MaxTryRedownloadTime = 5; // 重试总次数

		bool        _useWWWMode = true;
		/// <summary>
		/// Refreshed by the WWW coroutine at the end of each polling frame; the Update watchdog
		/// measures with _updateTimeStamp instead.
		/// </summary>
		float       _currTimeStamp;
		float       _startTimeStamp;
		/// <summary>
		/// Init does not restore this value, so a doubled timeout carries over to later retries of
		/// the same download until SetDownloadParams sets it again.
		/// </summary>
		float 		_maxTimeOut = MaxDownloadingTimeOut;
		float       _updateTimeStamp;
		int         _tryRedownloadTime = MaxTryRedownloadTime;
		string      _assetServerUrlRoot = LauncherConst.GameAssetServerURLRoot;

		ABSaveMode  _saveMode;
		DownloadState _currState;
		string      _downloadUrl;
		string      _abName;
		string      _abGUID;
		WWW         _abWWW;
		/// <summary>
		/// Filled from the bundle's main TextAsset in ToFileText and TextContent modes; stays null
		/// in other modes or when the main asset is not text.
		/// </summary>
		string      _abContent;

		/// <summary>
		/// Set only in InMemory mode; Reset unloads it with Unload(true), which also unloads
		/// objects loaded from it.
		/// </summary>
		AssetBundle   _abInMemory;

		Coroutine     _downloaderCoroutine;

		#region properties
		public bool IsDownloadOK
		{
			get { return _currState == DownloadState.Success; }
		}

		public bool IsDownloadFailed
		{
			get { return _currState == DownloadState.Failed; }
		}

		public string ABGUID
		{
			get { return _abGUID; }
		}

		public WWW ABInWWW
		{
			get { return _abWWW; }
		}

		public string AssetbundleContent
		{
			get { return _abContent; }
		}

		public AssetBundle ABInMemory
		{
			get { return _abInMemory; }
		}
		#endregion

		void Start () {
		
		}

		/// <summary>
		/// Clears timing, the retry count, the text result and any running coroutine, and leaves
		/// the state at None. It does not release _abWWW or _abInMemory (Reset does that) and keeps
		/// _maxTimeOut.
		/// </summary>
		private void Init()
		{
			_currState = DownloadState.None;
			_startTimeStamp = 0f;
			_currTimeStamp = 0f;
			_updateTimeStamp = 0f;
			_tryRedownloadTime = MaxTryRedownloadTime;
			_abContent = null;
			if (null != _downloaderCoroutine)	
			{
				StopCoroutine (_downloaderCoroutine);
			}
			_downloaderCoroutine = null;
		}

		/// <summary>
		/// Stores the parameters and arms the download, which starts on the following Update. Init
		/// runs before the state is set, so any earlier coroutine is stopped and the state ends as
		/// ReadyToDownload.
		/// </summary>
		public void SetDownloadParams(string bundleName, ABSaveMode saveMode = 
		                              ABSaveMode.ToFile, bool wwwMode = true,
		                              float timeOut = MaxDownloadingTimeOut, string abGUID = null)
		{
			_abName = bundleName;
			_abGUID = abGUID;
			_saveMode = saveMode;
			_maxTimeOut = timeOut;
			_tryRedownloadTime = MaxTryRedownloadTime;
			_useWWWMode = wwwMode;
			Init ();
			_currState = DownloadState.ReadyToDownload;
		}

		/// <summary>
		/// Returns false while a download is pending or running, so the WWW an active coroutine is
		/// polling is not disposed. Otherwise it clears state, unloads the in-memory bundle and
		/// disposes the WWW, then returns true.
		/// </summary>
		public bool Reset()
		{
			if (DownloadState.ReadyToDownload <= _currState && _currState <= DownloadState.Downloading)
				return false;

			Init ();
			if (null != _abInMemory) {
				_abInMemory.Unload (true);
				_abInMemory = null;
			}
			if (null != _abWWW) {
				_abWWW.Dispose ();
			}
			_abWWW = null;

			return true;
		}

		void Update()
		{
			switch (_currState) 
			{
			case DownloadState.None:
				return;

			// Every retry comes back through here. The previous WWW is disposed, the clock
			// restarts and the old coroutine is stopped before a new one starts, so one component
			// runs one download at a time.
			case DownloadState.ReadyToDownload:
				if (null != _abWWW) {
					_abWWW.Dispose();
				}
				_abWWW = null;
				_downloadUrl = _assetServerUrlRoot + _abName + LauncherConst.AssetbundlePostfix;
				Debug.Log("  ----> download assetbundle from " + _downloadUrl + ".");
				_startTimeStamp = Time.realtimeSinceStartup;
				_currTimeStamp = _startTimeStamp;
				_updateTimeStamp = _startTimeStamp;
				if (null != _downloaderCoroutine)	
				{
					StopCoroutine (_downloaderCoroutine);
				}
				_downloaderCoroutine = null;

				// The state is set to Downloading before StartCoroutine because the coroutine runs
				// up to its first yield at once. The HttpWebRequest path never yields, so it
				// finishes and sets Success or Failed inside that call.
				_currState = DownloadState.Downloading;
				if (_useWWWMode) {
					_downloaderCoroutine = StartCoroutine (DownloadWithUnityWWWMode (_downloadUrl));
				} else {
					_downloaderCoroutine = StartCoroutine (DownloadWithHttpWebRequestMode (_downloadUrl));
				}
				break;

			case DownloadState.Downloading:
				this.UpdateDownloading();
				break;

			default:
				break;
			}
		}


		/// <summary>
		/// Watchdog run every frame while Downloading, measured from the attempt's start. The
		/// half-second grace over _maxTimeOut lets the WWW coroutine's own timeout check act first;
		/// this one only fires if the coroutine is no longer being resumed.
		/// </summary>
		private void UpdateDownloading()
		{
			_updateTimeStamp = Time.realtimeSinceStartup;
			if (_updateTimeStamp - _startTimeStamp > _maxTimeOut + 0.5f)
			{
				// Uses the same counter and doubling as the coroutine's timeout, so both paths
				// draw on one retry budget.
				_tryRedownloadTime -= 1;
				// double expand the timeout interval.
				_maxTimeOut = Mathf.Min(_maxTimeOut * 2, 500f);

				if(_tryRedownloadTime < 0)
				{
					_currState = DownloadState.Failed;
					string msg = LauncherAssetLoader.ReadLauncherContentText(100016);
                    ConfirmUICtrl.ShowConfirmWindow(msg, new ConfirmUICtrl.BtnClickHander(this.ConfirmBtnClickHandler), 
					                                     new ConfirmUICtrl.BtnClickHander(this.CancelBtnClickHandler));
					Debug.LogError(string.Format(" UpdateDownloading: download assetbundle : {0} failed! maybe StartCoroutine is freezed, so skip me now!", 
					                             _downloadUrl));
				}
				else
				{
					_currState = DownloadState.ReadyToDownload;
					Debug.LogWarning(string.Format(" UpdateDownloading: download assetbundle : {0} failed! and try again. used time {1} sec, left try {2}  times.", 
					                             _downloadUrl, (_updateTimeStamp - _startTimeStamp), _tryRedownloadTime));
				}
			}
		}

		/// <summary>
		/// Polls the WWW once per frame until it finishes, errors or times out. Each break leaves
		/// the loop with the state already decided, and Update reacts to ReadyToDownload by
		/// starting a fresh attempt.
		/// </summary>
		private IEnumerator DownloadWithUnityWWWMode(string url)
		{
			_abWWW = new WWW(url);
			while(true)
			{
				if(null == _abWWW)
				{
					_currState = DownloadState.Failed;
					Debug.LogWarning(string.Format(" download {0} failed.", url));
					break;
				}

				if(_abWWW.isDone)
				{
					if(null != _abWWW.error)
					{
						string errStr = _abWWW.error;
						_tryRedownloadTime -= 1;
						// 403, 404 and a missing-file error end the download at once, whatever
						// tries remain; other errors retry until the counter drops below zero.
						if(errStr.Contains("403") || errStr.Contains("404") || errStr.Contains("FileNotFoundException") || _tryRedownloadTime < 0)
						{
							Debug.LogError(string.Format(" download {0} assetbundle with error {1}.", url, errStr));
							_currState = DownloadState.Failed;
							string msgContent = LauncherAssetLoader.ReadLauncherContentText(100016);
							ConfirmUICtrl.ShowConfirmWindow(msgContent, new ConfirmUICtrl.BtnClickHander(this.ConfirmBtnClickHandler),
							                                          new ConfirmUICtrl.BtnClickHander(this.CancelBtnClickHandler));
							break;
						}

						Debug.LogError(string.Format(" download {0} assetbundle with error {1}, restart download!", url, errStr));
						_currState = DownloadState.ReadyToDownload;
					}
					else
					{
						_currState = DownloadState.Success;
						Debug.Log(string.Format(" download {0} successful!", url));
					}
					break;
				}

				// _currTimeStamp is refreshed after this check, so the elapsed time seen here lags
				// by one frame.
				if(_currTimeStamp - _startTimeStamp > _maxTimeOut)
				{
					_tryRedownloadTime -= 1;
					// double expand the timeout interval.
					_maxTimeOut = Mathf.Min(_maxTimeOut * 2, 500f);

					if(_tryRedownloadTime < 0)
					{
						_currState = DownloadState.Failed;
						string msgContent = LauncherAssetLoader.ReadLauncherContentText(100016);
						ConfirmUICtrl.ShowConfirmWindow(msgContent, new ConfirmUICtrl.BtnClickHander(this.ConfirmBtnClickHandler), 
						                                      new ConfirmUICtrl.BtnClickHander(this.CancelBtnClickHandler));
						Debug.LogError(string.Format(" download assetbundle : {0} failed! and try [{1}] * [{2}] sec. timeout really!", 
						                             url, MaxTryRedownloadTime, _maxTimeOut));
					}
					else
					{
						_currState = DownloadState.ReadyToDownload;
						Debug.LogWarning(string.Format(" download assetbundle : {0} timeOut, and try next time! left try {1} times.", 
						                               url, _tryRedownloadTime));
					}
					break;
				}

				_currTimeStamp = Time.realtimeSinceStartup;
				yield return null;
			}

			// Results are saved only after success. ToFile writes raw bytes; ToFileText and
			// TextContent take the main TextAsset's text and unload the bundle; InMemory loads a
			// bundle from the bytes. A target path outside the bundle folder turns the result into
			// Failed.
			if(_currState == DownloadState.Success)
			{
				if(_saveMode == ABSaveMode.ToFile)
				{
					string filePath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) 
						+ _abName + LauncherConst.AssetbundlePostfix;
					if(!IsUnderBundleRoot(filePath))
					{
						_currState = DownloadState.Failed;
						Debug.LogError(string.Format(" download {0}: local path {1} is outside the bundle folder.", url, filePath));
					}
					else
					{
						FileInfo finfo = new FileInfo (filePath);
						// Creates any missing parent folders so nested relative bundle names can
						// be written.
						finfo.Directory.Create();
						File.WriteAllBytes(filePath, _abWWW.bytes);
					}
				}
				else if (_saveMode == ABSaveMode.ToFileText)
				{
					TextAsset abText = _abWWW.assetBundle.mainAsset as TextAsset;
					if(null != abText)
					{
						_abContent = abText.text;
						Debug.Log(" is TextAsset: " + _abContent);
					}
					_abWWW.assetBundle.Unload(true);
					string filePath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) 
						+ _abName + LauncherConst.TxtFilePostfix;
					if(!IsUnderBundleRoot(filePath))
					{
						_currState = DownloadState.Failed;
						Debug.LogError(string.Format(" download {0}: local path {1} is outside the bundle folder.", url, filePath));
					}
					else
					{
						FileInfo finfo = new FileInfo (filePath);
						finfo.Directory.Create();
						File.WriteAllText(filePath, _abContent);
					}
				}

				else if (_saveMode == ABSaveMode.TextContent)
				{
					TextAsset abText = _abWWW.assetBundle.mainAsset as TextAsset;
					if(null != abText)
					{
						_abContent = abText.text;
						Debug.Log(" is TextAsset: " + abText.text);
					}
					_abWWW.assetBundle.Unload(true);
				}
				else if(_saveMode == ABSaveMode.InMemory)
				{
					_abInMemory = AssetBundle.CreateFromMemoryImmediate(_abWWW.bytes);
				}
			}

			// In InMemory mode the WWW is kept because callers read ABInWWW.bytes afterwards, as
			// the updater does for the version file; Reset disposes it later.
			if(_saveMode != ABSaveMode.InMemory)
			{
				if (null != _abWWW) {
					_abWWW.Dispose();
				}
				_abWWW = null;
			}

			yield break;
		}
		/// <summary>
		/// Runs synchronously inside StartCoroutine: GetResponse and the stream read block the
		/// frame, and this path has no retry of its own. The while body runs once because it always
		/// ends in break.
		/// </summary>
		private IEnumerator DownloadWithHttpWebRequestMode(string url)
		{
			HttpWebRequest webRequest = null;
			Stream         oStream = null;
			WebResponse    response = null;
			int length = 0;

			while(true)
			{
				try
				{
					webRequest = (HttpWebRequest)WebRequest.Create(_downloadUrl);
					response = webRequest.GetResponse();
					oStream = response.GetResponseStream();
					// ContentLength sizes the buffer that the whole body is read into before
					// saving.
					length = (int)response.ContentLength;
					_currState = DownloadState.Success;
				}
					catch(WebException ex)
				{
					_currState = DownloadState.Failed;
					Debug.LogError(" ----------> DownloadWithHttpWebRequestMode Exception: " + ex.ToString() 
					               + ", from " + url);
					//Http响应错误
					WebExceptionStatus status = ex.Status;  
					// Response is read from the exception so the HTTP status code can be logged
					// and the response closed.
					HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;  
					if (status == WebExceptionStatus.ProtocolError)
					{
						Debug.LogError(" ----------> DownloadWithHttpWebRequestMode: The server returned protocol error and StatusCode is " +httpResponse.StatusCode);  
					}
					else if (status == WebExceptionStatus.NameResolutionFailure){  
						Debug.LogError(" ----------> DownloadWithHttpWebRequestMode: The server returned error, and can't resolute the server name.");  
					}else{  
						Debug.LogError(" ----------> DownloadWithHttpWebRequestMode: The server returned error, and StatusCode is "
						               + (null != httpResponse ? httpResponse.StatusCode.ToString() : status.ToString()));  
					}  
					if (null != httpResponse)
					{
						httpResponse.Close();  
					}
				}catch(Exception ex)
				{
					_currState = DownloadState.Failed;
					Debug.LogError(" ----------> DownloadWithHttpWebRequestMode Exception: " + ex.ToString() 
					               + ", from " + url);
				}
				break;
			}// while

			// A failed request leaves oStream null, so the coroutine ends here with the state
			// already Failed.
			if(null == oStream)
			{
				Debug.LogError("DownloadWithHttpWebRequestMode error! download url is :" + _downloadUrl);
				yield break;
			}

			//save into local file.
			if(_currState == DownloadState.Success)
			{
				byte[] data = new byte[length];  
				ReadDataFromStream(oStream, data);
				oStream.Close(); oStream = null;

				if(_saveMode == ABSaveMode.ToFile)
				{
					string filePath = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + _abName + LauncherConst.AssetbundlePostfix;
					if(!IsUnderBundleRoot(filePath))
					{
						_currState = DownloadState.Failed;
						Debug.LogError(string.Format(" download {0}: local path {1} is outside the bundle folder.", url, filePath));
					}
					else
					{
						FileInfo finfo = new FileInfo (filePath);
						finfo.Directory.Create();
						File.WriteAllBytes(filePath, data);
					}
				}

				else if (_saveMode == ABSaveMode.TextContent)
				{
					AssetBundle ab = AssetBundle.CreateFromMemoryImmediate(data);
					if(null != ab)
					{
						_abContent = (ab.mainAsset as TextAsset).text;
						Debug.Log(" is TextAsset: " + _abContent);
						ab.Unload(true);
					}
					ab = null;
				}
				
				else if(_saveMode == ABSaveMode.InMemory)
				{
					_abInMemory = AssetBundle.CreateFromMemoryImmediate(data);
				}
			}

			if(null != oStream)	{
				oStream.Close(); oStream = null;
			}

			if(null != response) {
				response.Close();
				response = null;
			}
			if(null != webRequest) {
				webRequest = null;
			}
		}
		
		/// <summary>
		/// Resolves the bundle root and the file to absolute paths and checks that the file lies
		/// inside the root; an empty root resolves to the current directory. The added trailing
		/// separator stops root "/d/b" from matching "/d/bx/f". Example: file "/d/b/../x.ab"
		/// resolves to "/d/x.ab", which is not under "/d/b/".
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

		//tool log read data step by step from file stream    
		private void ReadDataFromStream(Stream stream, byte[] data)  
		{  
			int alreadyReadLength = 0;  
			int totalLength = data.Length;  
			while (alreadyReadLength< totalLength)  
			{
				int currentLen = stream.Read(data, alreadyReadLength, totalLength - alreadyReadLength);
				alreadyReadLength += currentLen;
				if(currentLen <= 0)
				{
					break;
				}
			}  

			if(alreadyReadLength != totalLength)
			{
				Debug.LogError(string.Format("---->read length error: readLen:{0}  totalLen:{1}", alreadyReadLength, totalLength));
			}
		}

		// confirm button type ignore!
		private void ConfirmBtnClickHandler()
		{
			Debug.Log(" -------------> AssetbundleDownloader: ConfirmBtnClickHandler: go on, ignore this warning!");
		}

		// cancel button like quit the app.
		private void CancelBtnClickHandler()
		{
			Debug.Log(" -------------> AssetbundleDownloader: CancelBtnClickHandler, Quit game now.");
			Application.Quit();
		}

	}// class
} // namespace
