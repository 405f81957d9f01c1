/*
 * Holds a named pair of a download component and a loader for one assetbundle; the name is fixed
 * at construction, while both references can be replaced through their properties.
 */
using UnityEngine;

namespace Civil
{
	/// <summary>
	/// 保存 assetbundle 加载线程
	/// </summary>
	public class AssemblyAssetbundle
	{
		AssetbundleDownloader _abDownloader; // 下载线程
		AssemblyLoader        _abLoader;     // 加载线程 
		string 				  _name;
		
		// Use this for initialization
		public AssemblyAssetbundle(string name)
		{
			_name = name;
		}

		public AssetbundleDownloader ABDownloader
		{
			get { return _abDownloader;  }
			set { _abDownloader = value; }
		}

		public AssemblyLoader ABLoader
		{
			get { return _abLoader;  }
			set { _abLoader = value; }
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
