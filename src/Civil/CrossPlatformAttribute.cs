/**
 * CrossPlatformAttribute: bundle folders: false, the writable one where downloads go; true, the one packaged with the app.
**/
using UnityEngine;

namespace Civil
{
    public static class CrossPlatformAttribute
    {
        public static string BUNDLE_REAL_PATH(bool packaged)
        {
            return packaged ? Application.streamingAssetsPath + "/" : Application.persistentDataPath + "/AssetBundles/";
        }

        public static string BUNDLE_FILE_URL(bool packaged)
        {
            return "file://" + BUNDLE_REAL_PATH(packaged);
        }
    }
}
