using UnityEngine;

namespace SDK
{
    public class AndroidSdkGameObject : MonoBehaviour
    {
        private static AndroidSdkGameObject _instance;

        public static AndroidSdkGameObject Instance
        {
            get
            {
                if(null == _instance)
                {
                    GameObject obj = new GameObject("AndroidSdk");
                    _instance = obj.AddComponent<AndroidSdkGameObject>();
                }
                return _instance;
            }
        }

        void Awake()
        {
            #if UNITY_ANDROID
            Debug.Log("[sdk] AndroidSdkgameObject Awake");
            AndroidPlugin.Instance.SetSdkMsgReceiver(this.gameObject.name);
            DontDestroyOnLoad(this.gameObject);
            #endif
        }

        void Start()
        {
            Debug.Log("[sdk] AndroidSdkgameObject Start");
        }

        public void Init()
        {
            Debug.Log("[sdk] AndroidSdkgameObject Init");
        }

        public void SDKVersionCheck(string msg)
        {
            Debug.Log("SDKVersionCheck   call back----" + msg);
        }

    }
}
