/**
 * LauncherLoadingUICtrl: control update hot process on screen.
**/
using System;

using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Shows launcher progress. Awake binds the child labels and the slider. GameLauncher sets a
    /// target ratio each step, and Update copies that target onto the slider and the percentage
    /// label. GameLauncher's final step waits for LoadingShowFinished before it enters the game.
    /// </summary>
    public class LauncherLoadingUICtrl : MonoBehaviour
    {
        // ui components.
        private UILabel  _progressRatioLabel   = null;
        private UILabel  _updateContentLabel = null;
        private UILabel  _updateTipLabel = null;
        private UISlider _progress = null;
        
        private UILabel  _versionInfoLabel = null;
        private UILabel  _serverInfoLabel = null;

        // variable for simple control.
        private float _curProgressRatio    = 0.0f;
        private float _targetProgressRatio = 0.0f;
        /// <summary>
        /// A target change of 0.001 or less is not shown: with the bar at 0.300, a target of 0.3008
        /// stays hidden until a larger change arrives.
        /// </summary>
        private float _progressStep        = 0.001f;

        // Use this for initialization
        void Awake() 
        {
            Init();
        }
        
        /// <summary>
        /// Each lookup runs only while its field is still null, so calling Init again is harmless.
        /// A missing child path makes FindChild return null, and reading .gameObject on it throws.
        /// </summary>
        private void Init()
        {
            if (_progressRatioLabel == null)
            {
                _progressRatioLabel = transform.FindChild("ProgressBar/ProgressRatio").gameObject.GetComponent<UILabel>();
                _progressRatioLabel.text = "0.0%";
            }
            
            if (_updateContentLabel == null)
            {
                _updateContentLabel = transform.FindChild("LoadingContent").gameObject.GetComponent<UILabel>();
                // This text relies on LauncherAssetLoader.LoadTextContents having run first, which
                // GameLauncher does in the step before it builds this panel. An unknown id leaves
                // the label empty.
                _updateContentLabel.text = LauncherAssetLoader.ReadLauncherContentText(1339);
            }

            if (_updateTipLabel == null)
            {
                _updateTipLabel = transform.FindChild("LoadingTips").gameObject.GetComponent<UILabel>();
                _updateTipLabel.text = LauncherAssetLoader.ReadLauncherContentText(100012);
            }

            if (_progress == null)
            {
                _progress = transform.FindChild("ProgressBar").gameObject.GetComponent<UISlider>();
                _progress.value = 0.0f;
            }

            if (_versionInfoLabel == null)
            {
                _versionInfoLabel = transform.FindChild("VersionInfo").gameObject.GetComponent<UILabel>();
                _versionInfoLabel.text = String.Empty;
            }

            if (_serverInfoLabel == null)
            {
                _serverInfoLabel = transform.FindChild("ServerInfo").gameObject.GetComponent<UILabel>();
                _serverInfoLabel.text = String.Empty;
            }
        }

        // Use this for initialization
        void Start() 
        {
        
        }
        
        // Update is called once per frame
        void Update() 
        {
            // The bar jumps straight to the target with no easing. The second clause forces the
            // final value through: with the bar at 0.9995 and a target of 1.0, the gap of 0.0005
            // is below the step, yet 1.0 is still applied.
            if (Mathf.Abs(_targetProgressRatio - _curProgressRatio) > _progressStep
                || (_targetProgressRatio >= 1.0f && _curProgressRatio < 1.0f))
            {
                _curProgressRatio = _targetProgressRatio;
                _progress.value = _curProgressRatio;

                if (_progressRatioLabel != null)
                {
                    // For example, a ratio of 0.345 is shown as "34.5%".
                    _progressRatioLabel.text = (_curProgressRatio * 100.0f).ToString ("F1") + "%";
                }
            }
        }

        // set update progress ratio.
        public void SetUpdateProgressRatio(float targetRatio)
        {
            // This only stores the value; the slider changes on the next Update. GameLauncher
            // filters out values outside 0 to 1 before calling here.
            _targetProgressRatio = targetRatio;
        }

        // set update content.
        public void SetUpdateContent(string updateContent)
        {
            // A null or empty text is ignored and the old text stays. Otherwise the label is shown
            // again in case HideUpdateContent hid it.
            if (String.IsNullOrEmpty(updateContent) || _updateContentLabel == null)
            {
                return;
            }

            _updateContentLabel.gameObject.SetActive(true);
            _updateContentLabel.text = updateContent;
        }
        
        public void SetTips(string tipContent)
        {
            if (String.IsNullOrEmpty(tipContent) || _updateTipLabel == null)
            {
                return;
            }

            _updateTipLabel.gameObject.SetActive(true);
            _updateTipLabel.text = tipContent;
        }

        public void HideTips()
        {
            if (_updateTipLabel != null)
            {
                _updateTipLabel.gameObject.SetActive(false);
            }
        }
        
        public void HideUpdateContent()
        {
            if (_updateContentLabel != null)
            {
                _updateContentLabel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This becomes true only after Update has applied a target of 1.0 or more, so GameLauncher
        /// waits at least one more frame after FinishAllSteps before clearing itself.
        /// </summary>
        public bool LoadingShowFinished()
        {
            if (_curProgressRatio >= 1.0f)
            {
                return true;
            }
            
            return false;
        }
    }
}
