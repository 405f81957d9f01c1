/*
 * Keeps a lazily created single instance that resolves shaders by name. Callers register shaders
 * into a built-in table or a custom table. FindShader checks those tables first, then asks Unity's
 * Shader.Find, and finally falls back to the Diffuse shader.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Civil
{
	public class ShaderManager
	{
		private static ShaderManager _instance = null;
		
		private Dictionary<string, Shader> _allBuildInShaderDict = new Dictionary<string, Shader>();
		private Dictionary<string, Shader> _allCustomShaderDict = new Dictionary<string, Shader>();
		#region 共有接口
		public static ShaderManager Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new ShaderManager();
				}
				
				return _instance;
			}
		}
		#endregion
		
		#region 公有访问
		/// <summary>
		/// Returns null for a null or empty name. A name registered in both tables resolves to the
		/// built-in entry. A shader found through Shader.Find is not added to either table, so the
		/// next lookup for that name queries Unity again.
		/// </summary>
		public Shader FindShader(string shaderName)
		{
			if(string.IsNullOrEmpty(shaderName))
			{
				return null;
			}
			
			Shader result = null;
			
			//先在内置Shader寻找
			if(_allBuildInShaderDict.ContainsKey(shaderName))
			{
				result = _allBuildInShaderDict[shaderName];
			}
			if(result != null)
			{
				return result;
			}
			
			//没有，再在自定义Shader寻找
			if(_allCustomShaderDict.ContainsKey(shaderName))
			{
				result = _allCustomShaderDict[shaderName];
			}
			if(result != null)
			{
				return result;
			}
			
			//最后利用加载函数加载
			result = Shader.Find(shaderName);
			
			//没有的话用基本的默认shader
			if(result == null)
			{
				result = Shader.Find("Diffuse");
			}
			
			// This point is reached only when both the requested shader and Diffuse are missing,
			// and null is still returned after the log.
			if(result == null)
			{
				Debug.LogError("--->ShaderManager Can't find Shader:" + shaderName);
			}
			
			return result;
		}
		
		/// <summary>
		/// Null shaders are skipped, and the first shader registered under a name wins; later ones
		/// with the same name are ignored, the same rule AddBuildInShader keeps.
		/// </summary>
		public void AddCustomShader(Shader s)
		{
			if(s != null && !_allCustomShaderDict.ContainsKey(s.name))
			{
				_allCustomShaderDict.Add(s.name, s);
			}
		}
		
		public void AddBuildInShader(Shader s)
		{
			if(s != null && !_allBuildInShaderDict.ContainsKey(s.name))
			{
				_allBuildInShaderDict.Add(s.name, s);
			}
		}
		#endregion
	}
}
