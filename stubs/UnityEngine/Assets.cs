/**
 * Stand-in for the Unity engine's assets: Resources, TextAsset, AssetBundle, WWW and Shader.
 * A stand-in asset bundle file is the bytes of its one main asset, a TextAsset.
 * A prefab in Resources is plain text: one line per child path, then ':' and its component type names.
**/
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load looks under dataPath/Resources for a file named after the asset. It builds a
    /// GameObject tree from .prefab text and wraps any other file's bytes in a TextAsset.
    /// AssetBundle and WWW only carry raw bytes, and WWW downloads them on a background task.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
            string assetName = Path.GetFileName(path);
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, assetName + ".*") : new string[0];
            if (files.Length == 0)
            {
                Debug.LogWarning(" Resources: can't find " + path + ".");
                return null;
            }
            if (files[0].EndsWith(".prefab", StringComparison.Ordinal))
            {
                return LoadPrefab(assetName, File.ReadAllLines(files[0])) as T;
            }
            return new TextAsset(File.ReadAllBytes(files[0])) { name = assetName } as T;
        }

        private static GameObject LoadPrefab(string assetName, string[] lines)
        {
            GameObject root = new GameObject(assetName, true);
            foreach (string line in lines)
            {
                string[] parts = line.Split(':');
                GameObject target = root;
                foreach (string childName in parts[0].Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    Transform child = target.transform.FindChild(childName.Trim());
                    if (child == null)
                    {
                        child = new GameObject(childName.Trim(), true).transform;
                        child.parent = target.transform;
                    }
                    target = child.gameObject;
                }
                string typeNames = parts.Length > 1 ? parts[1] : String.Empty;
                foreach (string typeName in typeNames.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    target.AddComponent(FindType(typeName));
                }
            }
            return root;
        }

        private static Type FindType(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException("no component type " + typeName);
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    public class AssetBundle : Object
    {
        private byte[] _bytes;

        internal AssetBundle(string name, byte[] bytes)
        {
            this.name = name;
            _bytes = bytes;
        }

        public Object mainAsset
        {
            get { return _bytes == null ? null : new TextAsset(_bytes) { name = name }; }
        }

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            return new AssetBundle(String.Empty, binary);
        }

        /// <summary>
        /// The argument is ignored here; Unity destroys the objects already loaded from the bundle
        /// when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _bytes = null;
        }
    }

    // http:// through HttpClient (which honours http_proxy), file:// from disk.
    public class WWW : IDisposable
    {
        private readonly string _url;
        private readonly Task<byte[]> _download;
        private string _error = null;
        private AssetBundle _assetBundle = null;

        public WWW(string url)
        {
            _url = url;
            _download = Task.Run(() => Download(url));
        }

        #region properties
        public bool isDone
        {
            get { return _download.IsCompleted; }
        }

        public float progress
        {
            // Progress jumps from 0 to 1 in this stub, while Unity reports values in between.
            get { return isDone ? 1f : 0f; }
        }

        public string error
        {
            get { return isDone ? _error : null; }
        }

        public byte[] bytes
        {
            get { return (isDone && _error == null) ? _download.Result : new byte[0]; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (_assetBundle == null && isDone && _error == null)
                {
                    _assetBundle = new AssetBundle(Path.GetFileName(new Uri(_url).AbsolutePath), bytes);
                }
                return _assetBundle;
            }
        }
        #endregion

        private async Task<byte[]> Download(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath))
                    {
                        throw new FileNotFoundException("Could not find file " + uri.LocalPath);
                    }
                    return File.ReadAllBytes(uri.LocalPath);
                }

                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return null;
                    }
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception ex)
            {
                _error = ex.GetType().Name + ": " + ex.Message;
                return null;
            }
        }

        public void Dispose()
        {
            _assetBundle = null;
        }
    }

    public class Shader : Object
    {
        // the engine's built-in shaders that the stand-in knows.
        private static readonly string[] BuiltInNames = { "Diffuse", "Specular", "Unlit/Texture", "Unlit/Transparent" };

        public static Shader Find(string name)
        {
            // Only these four names are found here; Unity finds any shader included in the build.
            return Array.IndexOf(BuiltInNames, name) >= 0 ? new Shader { name = name } : null;
        }
    }
}
