/**
 * ConfirmUICtrl: a confirm window on the launcher's UI root; its confirm and cancel buttons call their handler and close it.
**/
using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Shows a prompt with confirm and cancel buttons. ShowConfirmWindow instantiates the confirm
    /// panel under the 2D UI root, gets this controller back and fills in the message and both
    /// handlers. Awake finds the Content label and the two buttons among the panel's children and
    /// routes their clicks to CloseWith, which runs the chosen handler, if any, and then destroys
    /// the window, so each window answers one click.
    /// </summary>
    public class ConfirmUICtrl : MonoBehaviour
    {
        public delegate void BtnClickHander();

        private UILabel _contentLabel = null;
        private BtnClickHander _confirmHandler = null;
        private BtnClickHander _cancelHandler = null;

        void Awake()
        {
            _contentLabel = transform.FindChild("Content").gameObject.GetComponent<UILabel>();
            UIEventListener.Get(transform.FindChild("ConfirmBtn").gameObject).onClick = OnConfirmClick;
            UIEventListener.Get(transform.FindChild("CancelBtn").gameObject).onClick = OnCancelClick;
        }

        public static void ShowConfirmWindow(string msg, BtnClickHander confirm, BtnClickHander cancel)
        {
            GameObject uiRoot = GameObject.Find(LauncherConst.UICamRoot2DName);
            ConfirmUICtrl ctrl = LoadAssets.CreatePanelAndMountToUICam(uiRoot, LauncherConst.UIConfirmPath, "ConfirmUICtrl") as ConfirmUICtrl;
            // This relies on Awake having already set _contentLabel, as Unity runs Awake inside
            // AddComponent for an active object.
            ctrl._contentLabel.text = msg;
            ctrl._confirmHandler = confirm;
            ctrl._cancelHandler = cancel;
        }

        private void OnConfirmClick(GameObject go)
        {
            CloseWith(_confirmHandler);
        }

        private void OnCancelClick(GameObject go)
        {
            CloseWith(_cancelHandler);
        }

        private void CloseWith(BtnClickHander handler)
        {
            if (handler != null)
            {
                handler();
            }
            GameObject.Destroy(gameObject);
        }
    }
}
