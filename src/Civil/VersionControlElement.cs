/**
 * VersionControlElement: an git like component which was used to control version control.
**/
using System;

using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Holds one line of a version list in one of two "$"-joined text formats. A version line is
    /// guid$exportPath$timeStamp$littleVersion$charpterID, and an MD5 line is guid$assetPath$md5.
    /// The Create methods parse these lines, and VersionContent and MD5Content write them back.
    /// </summary>
    public class VersionControlElement
    {
        // common methods:.
        public static readonly string ConnectorChar = "$";
        
        private string _guid = null;
        public string GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }

        private string _timeStamp = null;
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        private int _littleVersion = 1;
        public int LittleVersion
        {
            get { return _littleVersion; }
            set { _littleVersion = value; }
        }
        
        private int _charpterID = 1;
        public int CharpterID
        {
            get { return _charpterID; }
            set { _charpterID = value; }
        }

        private string _md5Value = null;
        public string MD5Value
        {
            get { return _md5Value; }
            set { _md5Value = value; }
        }

        private string _assetPath = null;
        public string AssetPath
        {
            get { return _assetPath; }
            set { _assetPath = value; }
        }

        private string _exportRelativePath = null;
        public string ExportRelativePath
        {
            get { return _exportRelativePath; }
            set { _exportRelativePath = value; }
        }

        private bool _needUpdate = false;
        public bool IsNeedUpdate
        {
            get { return _needUpdate; }
            set { _needUpdate = value; }
        }

        /// <summary>
        /// Produces 12 digits from local time: the four-digit year, then two digits each for month,
        /// day, hour and minute.
        /// </summary>
        private string CurrentTimeStamp
        {
            get 
            {
                DateTime dt = System.DateTime.Now;
                return String.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute);
            }
        }

        public string VersionContent 
        {
            get 
            {
                // Both the export path and the time stamp are required. A null GUID becomes an
                // empty first field. With GUID "g1", path "Lua/x" and time stamp "T", the result
                // is "g1$Lua/x$T$1$1".
                if (!String.IsNullOrEmpty(_exportRelativePath) && !String.IsNullOrEmpty(_timeStamp))
                {
                    return _guid + ConnectorChar + _exportRelativePath + ConnectorChar + _timeStamp + ConnectorChar + _littleVersion + ConnectorChar + _charpterID;
                }
                
                Debug.LogWarning(" VersionContent is null : exportRelativePath =[" + _exportRelativePath + "], GUID = [" + _guid + "].");
                return null;
            }
        }

		public string MD5Content
		{
			get
			{
				// Both the GUID and the MD5 value are required. A null AssetPath becomes an empty
				// middle field.
				if (!String.IsNullOrEmpty(_guid) && !String.IsNullOrEmpty(_md5Value))
				{
					return _guid + ConnectorChar + _assetPath + ConnectorChar + _md5Value;
				}
				return null;
			}
		}
		
		public static VersionControlElement CreateMD5Element(string content)
		{
			if (String.IsNullOrEmpty(content))
			{
				return null;
			}
			
			// StringSplitOptions.None keeps empty fields, so each field stays at its index. At
			// least three parts are needed, extra parts are ignored, and fewer parts return null.
			string[] sArray = content.Split(new string[]{ConnectorChar}, StringSplitOptions.None);
			VersionControlElement item = null;
			if (sArray != null && sArray.Length > 2)
			{
				item = new VersionControlElement();
				item.GUID = sArray[0];
				item.AssetPath = sArray[1];
				item.MD5Value = sArray[2];
			}
			
			return item;
		}
		
        public static VersionControlElement CreateVersionControlElement(string content)
        {
            if (String.IsNullOrEmpty(content))
            {
                return null;
            }

            string[] sArray = content.Split(new string[]{ConnectorChar}, StringSplitOptions.None);
            VersionControlElement item = null;
            // At least five parts are needed. "g$Lua/a$T$2$3" gives LittleVersion 2 and CharpterID
            // 3. A non-numeric fourth or fifth field makes int.Parse throw FormatException, which
            // is not caught here.
            if (sArray != null && sArray.Length > 4)
            {
                item = new VersionControlElement();
                item.GUID = sArray[0];
                item.ExportRelativePath = sArray[1];
                item.TimeStamp = sArray[2];
                item.LittleVersion = int.Parse (sArray[3]);
                item.CharpterID = int.Parse (sArray[4]);
            }

            return item;
        }

        /// <summary>
        /// A new element is stamped with the current time. CreateVersionControlElement overwrites
        /// that stamp, but CreateMD5Element keeps it.
        /// </summary>
        public VersionControlElement()
        {
            _guid = null;
            _littleVersion = 1;
            _charpterID = 1;
            _md5Value = null;
            _assetPath = null;
            _timeStamp = CurrentTimeStamp;
        }

        /// <summary>
        /// Arguments of zero or less keep the old values, so Reflesh(3) sets LittleVersion to 3 and
        /// leaves CharpterID unchanged. A null or empty timeStamp resets the stamp to now. The
        /// method always returns true.
        /// </summary>
        public bool Reflesh(int littleVersion = -1, int charpterID = -1, string timeStamp = null)
        {
            _littleVersion  = littleVersion > 0 ? littleVersion : _littleVersion;
            _charpterID     = charpterID > 0 ? charpterID : _charpterID;
            _timeStamp      = String.IsNullOrEmpty(timeStamp) ? CurrentTimeStamp : timeStamp;

            return true;
        }
    }
}
