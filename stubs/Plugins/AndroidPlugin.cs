/**
 * Stand-in for the Android SDK plug-in (a device). Off a device no SDK update runs: isUpdating() answers
 * Updating, which starts false; only a test sets it.
**/
using UnityEngine;

namespace SDK
{
    public class AndroidPlugin
    {
        private static AndroidPlugin _instance;

        public static AndroidPlugin Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new AndroidPlugin();
                }
                return _instance;
            }
        }

        public bool Updating { get; set; }

        public bool isUpdating()
        {
            return Updating;
        }

        public void SetSdkMsgReceiver(string receiverName)
        {
            Debug.Log("[sdk] AndroidPlugin: sdk messages go to " + receiverName + ".");
        }
    }
}
