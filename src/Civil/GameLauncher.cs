using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Civil
{
	/// <summary>
	/// Runs the launch as a state machine. Each frame Update polls the handler for _curStep until
	/// it sets _finishedCurStep, then moves to the next LauncherStep value and creates that step's
	/// component. Steps therefore run in enum declaration order.
	/// </summary>
	public class GameLauncher : MonoBehaviour 
	{
	    private LauncherStep _curStep;
	    private bool _finishedCurStep = false;
		
	    // Launcher UI.
	    private GameObject _UIRoot2DGo = null;
	    private GameObject _launcherPanelGo = null;
	    private LauncherLoadingUICtrl _launcherLoadingCtrl = null;
		// CSharp assembly and lua assetbundle Loader.
		private GameObject _gameScriptGo = null;
		private float _curLoadingRatio = 0.0f;
		private float _stepStartLoadingRatio = 0.0f;
		
		// game updater components.
		private CSharpLoader 				_csharpLoader = null;
		private FirstUpdateControl   _firstUpdateCtrl = null;
		private ConfirmUICtrl 				_confirmUICtrl = null;
		private AssetbundleUpdater 	 _abUpdater = null;
	    private GameServerControl _gameServerCtrl = null;
	    private LuaScriptLoader _luaScriptLoader = null;
		
		void Awake()
		{
	        Debug.Log(" GameLauncher is starting now, TimeStamp is " + Time.realtimeSinceStartup.ToString("F2") + " sec.");
			
			SDK.AndroidSdkGameObject.Instance.Init();

	        _curStep  = LauncherStep.None;
	        _curLoadingRatio = 0.0f;
	        _stepStartLoadingRatio = 0.0f;
		}
		
		// Use this for initialization
		void Start() 
		{
		
		}
		
		// Update is called once per frame
		void Update() 
		{
		    // we need wait until the Sdk has finished update process.
		    if (SDK.AndroidPlugin.Instance.isUpdating())
		    {
		        return;
		    }

		    // Each handler is polled once per frame until it reports done, so a handler must not
		    // block.
		    switch(_curStep)
		    {
		        // step 1: load localize texts.
		        case LauncherStep.None:
		            LauncherAssetLoader.LoadTextContents(); // load language files from resources path. when the config file was updated, we need reload again.
		            _finishedCurStep = true;
		            break;

		        // step 2: Launcher UI.
		        case LauncherStep.InitLauncherUI:
		            UpdateInitLauncherUI();
		            break;

		        // step 3: check the network connection.
		        case LauncherStep.CheckNetworkStatus:
		            CheckNetworkStatus();
		            break;

		        // step 4: check launcher params.
		        case LauncherStep.CheckLauncherParams:
		            CheckLauncherParams();
		            break;

		        // step 5: go to check and refresh local file's version control information: FirstConfigFile.
		        case LauncherStep.UpdateFirstConfigFile:
		            UpdateFirstConfigFile();
		            break;

		        // NO NEED: step 6: go to check confirm and check if user confirm to update the package.
		        case LauncherStep.ConfirmAssetsUpdate:
		            break;

		        // step 7: go to check cs assembly code and then update descrepancy assemblies.
		        case LauncherStep.UpdateCSharpCode:
		            UpdateCSharpCode();
		            break;
		        // step 8: Update Version Control File: since sometimes we need this file as latest version_control component.
		        case LauncherStep.UpdateAssetbundles:
		            UpdateVersionControlFile();
		            break;

		        // step 9: Load lua script assets.
		        case LauncherStep.LoadLuaScripts:
		            LoadLuaScriptsAssets();
		            break;

		        case LauncherStep.UpdateMustUpdateAssets:
		            UpdateMustUpdateAssets();
		            break;

		        case LauncherStep.FinishAllSteps:
		            SetLauncherLoadingProgressRatio(1.0f);
		            SetLoadingUpdateContent("launcher update finished.");
		            _finishedCurStep = true;
		            break;

		        // Total is the resting state. The launcher destroys itself only after the bar has
		        // visibly reached 100%, then enters the game.
		        case LauncherStep.Total:
		            if(_launcherLoadingCtrl != null && _launcherLoadingCtrl.LoadingShowFinished())
		            {
		                ClearLauncher();
		                EnterGameMainEntry();
		            }
		            break;
		    }

		    // find next step to update launcher.
		    if (_finishedCurStep)
		    {
		        // Advancing by adding 1 requires the LauncherStep values to be consecutive and in
		        // launch order.
		        _curStep = (LauncherStep)((int)_curStep + 1);

			    // A step's component is created as the step is entered. Its handler treats a null
			    // or unfinished component as "keep waiting". CSharpLoader gets its own
			    // DontDestroyOnLoad object, so ClearLauncher destroying this object does not
			    // remove it.
			    if (_curStep == LauncherStep.UpdateCSharpCode) 
			    {
				    _gameScriptGo = new GameObject(LauncherConst.CSharpLoaderName);
				    GameObject.DontDestroyOnLoad(_gameScriptGo);
				    _csharpLoader = _gameScriptGo.AddComponent<CSharpLoader>();
                    // _firstUpdateCtrl already exists here because UpdateFirstConfigFile, which
                    // creates it, comes earlier in the order.
                    _csharpLoader.FirstUpdateCtrl = _firstUpdateCtrl;
			    }
                else if (_curStep == LauncherStep.UpdateFirstConfigFile)
                {
                    _firstUpdateCtrl = gameObject.AddComponent<FirstUpdateControl>();
                }
                else if (_curStep == LauncherStep.ConfirmAssetsUpdate)
                {
                    // Returning skips the reset below, so _finishedCurStep stays true and the next
                    // frame steps straight past ConfirmAssetsUpdate without waiting for input.
                    _finishedCurStep = true;
                    return; // no need wait for player comfirmation.
                }
                else if (_curStep == LauncherStep.UpdateAssetbundles)
                {
                    _abUpdater = gameObject.AddComponent<AssetbundleUpdater>();
                    _abUpdater.FirstUpdateCtrl = _firstUpdateCtrl;
                }
                else if (_curStep == LauncherStep.LoadLuaScripts)
                {
                    _luaScriptLoader = gameObject.AddComponent<LuaScriptLoader>();
                    _luaScriptLoader.ABUpdater = _abUpdater;
                }
                else if (_curStep == LauncherStep.UpdateMustUpdateAssets)
                {
                    _gameServerCtrl = gameObject.AddComponent<GameServerControl>();
                    _gameServerCtrl.FirstUpdateCtrl = _firstUpdateCtrl;
                }
                else if (_curStep == LauncherStep.FinishAllSteps && !_abUpdater.IsAnyDownloadFailed)
                {
                    // Reloads update control data only when no bundle download failed. _abUpdater
                    // was created on entering UpdateAssetbundles, which runs before this step.
                    _firstUpdateCtrl.RefreshAll(true); // refresh all update control information to memory, once every assetbundle is downloaded.
                }
			
		        _finishedCurStep = false;
                // Each step measures its progress from where the previous step left the bar. The
                // C# and assetbundle steps depend on this baseline.
                _stepStartLoadingRatio = _curLoadingRatio;

		        Debug.Log(" GameLauncher: now go to next step: " + _curStep + ".");
		    }
		}

		// if launcher update finished, we will clear this game object.
		private void ClearLauncher()
		{
            GameObject.Destroy(_launcherPanelGo);
            _launcherPanelGo = null;

			// clear this game object.
			GameObject.Destroy(gameObject);
		}
		
		private bool IsFinishedLauncher()
		{
			// Relies on enum ordering, so only Total counts as finished.
			return _curStep > LauncherStep.FinishAllSteps;
		}
		
		// after launcher process, we will go into the game.
		private void EnterGameMainEntry()
		{
		    // In this version, we run game in C#.
		    GameMainEntry.GetInstance().LetsPlayNow();
		}
		
		private void UpdateInitLauncherUI()
		{
			// init launcher UI.
			_UIRoot2DGo = LoadAssets.LoadAndInstantiateGameObject(LauncherConst.UICamRoot2DPath);
			_launcherLoadingCtrl = LoadAssets.CreatePanelAndMountToUICam(_UIRoot2DGo, LauncherConst.LauncherLoadingPanelPath, "LauncherLoadingUICtrl") as LauncherLoadingUICtrl;
		    if (_launcherLoadingCtrl != null)
		    {
		        _launcherPanelGo = _launcherLoadingCtrl.gameObject;
		        SetLoadingContent();
		    }
			
			// Each quick step adds 1% to the bar.
			_curLoadingRatio += 0.01f;
			SetLauncherLoadingProgressRatio(_curLoadingRatio);
		    SetLoadingUpdateContent("Init Launcher UI.");
			_finishedCurStep = true;
		}
		
		// method to check network status.
		private void CheckNetworkStatus()
		{
		    CheckNetworkState();
			
			_curLoadingRatio += 0.01f;
			SetLauncherLoadingProgressRatio(_curLoadingRatio);
		    SetLoadingUpdateContent("Check network status.");
			_finishedCurStep = true;
		}
		
		// check local launcher params.
		private void CheckLauncherParams()
		{
			_curLoadingRatio += 0.01f;
			SetLauncherLoadingProgressRatio(_curLoadingRatio);
		    SetLoadingUpdateContent("Check launcher params.");
			_finishedCurStep = true;
		}
		
		// update firstdownload xml file.
		private void UpdateFirstConfigFile()
		{
		    // Waits for FirstUpdateControl to finish. When it reports a new APK version, local
		    // version control files are wiped so the later steps start from nothing.
		    if (_firstUpdateCtrl != null && _firstUpdateCtrl.IsFinishedAll)
		    {
		        _finishedCurStep = true;

		        // if we need update apk, we will delete all update control files.
		        if (_firstUpdateCtrl.IsUpdateApkVersion)
		        {
		            ClearVersionControlFiles();
		        }
		    }
		}
		
		private void ConfirmBtnClickHandler()
		{
		    Debug.Log(" -------------> GameLauncher: ConfirmBtnClickHandler: go to the next step.");

			_finishedCurStep = true;
		}
		
		/// <summary>
		/// Cancelling ends the application.
		/// </summary>
		private void CancelBtnClickHandler()
		{
		    Debug.Log(" -------------> GameLauncher: CancelBtnClickHandler, quit game now.");
		    
		    Application.Quit();
		}
		
		// update game code and refresh game CSharp code.
		private void UpdateCSharpCode()
		{
			if (_csharpLoader != null)
			{
				if (_csharpLoader.IsFinishedAll)
				{
				    _curLoadingRatio += 0.01f;
					
			        SetLauncherLoadingProgressRatio(_curLoadingRatio);
					SetLoadingUpdateContent("update cs code.");

					_finishedCurStep = true;
				}
				else
				{
				    // While assemblies update, the bar creeps 0.2% per frame but stops 10% above
				    // the step's start. For example, starting at 0.03 it stops near 0.13.
				    if (Mathf.Abs(_curLoadingRatio - _stepStartLoadingRatio) < 0.10f)
				    {
				        _curLoadingRatio += 0.002f;
			            SetLauncherLoadingProgressRatio(_curLoadingRatio);
				    }
				}
			}
		}
		
		// update all assetbundles files.
	    private void UpdateVersionControlFile()
		{
		    if (_abUpdater != null)
		    {
		        if (_abUpdater.IsFinished)
		        {
		            _curLoadingRatio += 0.01f;
					
			        SetLauncherLoadingProgressRatio(_curLoadingRatio);
					SetLoadingUpdateContent("update version control file.");
					
					_finishedCurStep = true;
		        }
		        else
		        {
		            float ratio = 0.0f;
		            if (_abUpdater.AssetbundleUpdateRatio(out ratio))
		            {
		                // Download progress fills 60% of the bar above the step start. A start of
		                // 0.04 with ratio 0.5 gives 0.34.
		                _curLoadingRatio = _stepStartLoadingRatio + ratio * 0.60f;
			            SetLauncherLoadingProgressRatio(_curLoadingRatio);
		            }
		        }
		    }
		}
		
		// load lua script assetbundles.
		private void LoadLuaScriptsAssets()
		{
		    if (_luaScriptLoader != null && _luaScriptLoader.IsFinished)
		    {
			    _curLoadingRatio += 0.01f;
					

		        SetLauncherLoadingProgressRatio(_curLoadingRatio);
				SetLoadingUpdateContent("update lua script assets.");
					
				_finishedCurStep = true;
		    }
		}
		
		// update all other assetbundles files.
		private void UpdateMustUpdateAssets()
		{
		    // The bar is held at 99% here. FinishAllSteps takes it to 100%, which lets the Total
		    // step proceed.
		    _curLoadingRatio = 0.99f;
			SetLauncherLoadingProgressRatio(_curLoadingRatio);
			SetLoadingUpdateContent("update must be update assets.");
			
		    if (_gameServerCtrl != null)
		    {
		        if (_gameServerCtrl.IsFinishedAll)
		        {
		            _finishedCurStep = true;
		        }
		    }
		    else
		    {
		        _finishedCurStep = true;
		    }
		}

		// set update progress ratio.
		private void SetLauncherLoadingProgressRatio(float ratio)
		{
			// Values outside 0..1 are dropped rather than clamped, so the bar keeps its last
			// value.
			if (ratio < 0.0f || ratio > 1.0f || _launcherLoadingCtrl == null)
			{
				return;
			}
			
			_launcherLoadingCtrl.SetUpdateProgressRatio( ratio );
		}
		
		// set update content.
		private void SetLoadingUpdateContent(string content)
		{
		    if (_launcherLoadingCtrl == null)
		    {
		        return;
		    }
		}

		private void SetLoadingContent()
		{
		    if (_launcherLoadingCtrl == null)
		    {
		        return;
		    }
		    
		    _launcherLoadingCtrl.SetTips("更新资源中");
		    _launcherLoadingCtrl.SetUpdateContent("服务器在很努力的加载中");
		}
		
		/// <summary>
		/// Polls reachability every 2 seconds and ends as soon as any network is reachable.
		/// </summary>
		private IEnumerator CheckNetworkState()
		{
		    // good network connectivity.
		    while (true)
		    {
		        if (Application.internetReachability == NetworkReachability.NotReachable)
		        {
		            yield return new WaitForSeconds(2.0f); // wait 2 seconds, and check network status again.
		        }
		        else
		        {
		            yield break;
		        }
		    }
		}

		private void OnApplicationQuit()
		{
		}

		/// <summary>
		/// Removes the version bundle, the first-download config and the server config, then the
		/// whole bundle folder.
		/// </summary>
		private void ClearVersionControlFiles()
		{
            string path = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.VersionFile + LauncherConst.AssetbundlePostfix;
            if (File.Exists(path))
		    {
                File.Delete(path);
		        Debug.Log(" ClearVersionControlFiles: " + path + ".");
		    }
		    
		    path = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.FirstDownloadConfigFile + LauncherConst.TxtFilePostfix;
		    if (File.Exists(path))
		    {
		        File.Delete(path);
		        Debug.Log(" ClearVersionControlFiles: " + path + ".");
		    }

		    path = CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + LauncherConst.GameServerConfigName + LauncherConst.TxtFilePostfix;
		    if (File.Exists(path))
		    {
		        File.Delete(path);
		        Debug.Log(" ClearVersionControlFiles: " + path + ".");
		    }

		    if (Directory.Exists(CrossPlatformAttribute.BUNDLE_REAL_PATH(false)))
		    {
                // Passing true deletes the folder recursively, including files not named above.
                Directory.Delete(CrossPlatformAttribute.BUNDLE_REAL_PATH(false), true);
		        Debug.Log(" ClearVersionControlFiles: delete all files in " + CrossPlatformAttribute.BUNDLE_REAL_PATH(false) + ".");
		    }
		}
	}	
}
