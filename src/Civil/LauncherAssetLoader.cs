/**
 * LauncherAssetLoader: load config text files:
 *                    namely languages: Simplified Chinese, Traditional Chinese, Korean; a simple Text keyWord and content
 *                    mapping for launcher.
**/

using System;
using System.Collections.Generic;

using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Holds the launcher's localized text. LoadTextContents fills a table from the JSON array in
    /// Resources "Common/Content", keyed by integer id. ReadLauncherContentText then picks one
    /// language column from that table, using LauncherConst.Language.
    /// </summary>
    public static class LauncherAssetLoader
    {
        // key words dictionaries.
        private static Dictionary<int, string[]> _launcherTextDict = new Dictionary<int, string[]>();
        /// <summary>
        /// Each id maps to this many strings: index 0 holds the "sc" field, 1 holds "tc" and 2
        /// holds "korean".
        /// </summary>
        private static int _totalLanguage = 3;
        
        public static void LoadTextContents()
        {
            // initialize.
            if (_launcherTextDict == null)
            {
                _launcherTextDict = new Dictionary<int, string[]>();
            }
            // Clearing the table first lets the method run again and reload the text without
            // leaving stale entries behind.
            _launcherTextDict.Clear();

            try
            {
                TextAsset contentAsset = Resources.Load<TextAsset>("Common/Content");
                LitJson.JsonData itemData = LitJson.JsonMapper.ToObject(contentAsset.text);

                for (int index = 0; index < itemData.Count; index++)
                {
                    LitJson.JsonData entry = itemData[index];
                    string key = entry["id"].ToString();
                    int iKey = 0;

                    // Entries whose "id" is not an integer, such as "abc", are skipped with a
                    // warning. A repeated integer id makes Dictionary.Add throw, which ends the
                    // loop through the catch below.
                    if (int.TryParse(key, out iKey))
                    {
                        string[] items = new string[_totalLanguage];
                        items[0] = entry["sc"].ToString();
                        items[1] = entry["tc"].ToString();
                        items[2] = entry["korean"].ToString();
                        _launcherTextDict.Add(iKey, items);
                    }
                    else
                    {
                        Debug.LogWarning(" LoadTextContents: load " + key + " failed. and [ " + key + " ] must be a number-int.");
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing asset, bad JSON or a missing field lands here. Any entries added
                // before the failure stay in the table.
                Debug.LogError(" LoadTextContents: Exception is " + ex.Message);
            }
        }

        /**
         * Read launcher content text according to id, which was an int.
         * @param: index, the int id of the content text.
        **/
        public static string ReadLauncherContentText(int index)
        {
            string result = String.Empty;
            if (_launcherTextDict.ContainsKey(index))
            {
                // The enum's integer value is used directly as the column index, so it must be 0,
                // 1 or 2.
                result = _launcherTextDict[index][(int)LauncherConst.Language];
            }
            else
            {
                // An unknown id returns an empty string instead of throwing.
                Debug.LogWarning(" content text does not contains key " + index + ".");
            }

            return result;
        }
    }
}
