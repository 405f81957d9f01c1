/**
 * GameServerControl: control game update action which was triggered by game server.
 *                               to simulate all there is some methods just like an server;
**/


using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Downloads the server config only when FirstUpdateControl asks for it. IsFinishedAll becomes
    /// true on success, on failure, or at once when no download is needed.
    /// </summary>
    public class GameServerControl : MonoBehaviour 
    {
        private AssetbundleDownloader _abDownloader = null;
        private string _serverConfigName = null;
        
        private FirstUpdateControl _firstUpdateCtrl = null;
        
        private bool _finished = false;

        // getters and setters.
        public FirstUpdateControl FirstUpdateCtrl
        {
            set { _firstUpdateCtrl = value; }
        }

        public bool IsFinishedAll
        {
            get { return _finished; }
        }

        // Use this for initialization
        void Start() 
        {
            _serverConfigName = LauncherConst.GameServerConfigName;
            
            // FirstUpdateCtrl must be assigned before Start. GameLauncher assigns it immediately
            // after AddComponent, in the same frame.
            if (_firstUpdateCtrl.NeedUpdateServerConfig)
            {
                _abDownloader = gameObject.AddComponent<AssetbundleDownloader>();
                _abDownloader.SetDownloadParams(_serverConfigName, ABSaveMode.ToFileText, true, 5.0f, null);
            }
            else
            {
                _finished = true;
            }
        }
        
        // Update is called once per frame
        void Update() 
        {
            if (_abDownloader != null && _abDownloader.IsDownloadOK)
            {
                _firstUpdateCtrl.RefreshServerConfig(true);
                _abDownloader.Reset();
                Debug.Log(" UpdateServerConfig OK.");
                
                _finished = true;
            }
            else if (_abDownloader != null && _abDownloader.IsDownloadFailed)
            {
                _finished = true; // the downloader has asked the player, and going on keeps the local server config.
            }
        }
    }
}
