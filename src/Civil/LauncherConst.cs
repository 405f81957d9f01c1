/**
 * LauncherConst: launcher data for simple management; such as assetbundle name; updater version no; constants etc.
**/
using System;
using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Static field initializers run in textual order. BundleVersionFile, GameAssetServerURLRoot
    /// and CSAssemblyURL read fields declared above them, so moving those fields below their users
    /// would leave null parts in the strings.
    /// </summary>
    public static class LauncherConst
    {
        public static readonly string ProjectNameSpace = "Civil";
        public static readonly string ToLuaNameSpace = "LuaInterface";

        // game main entry name.
        public static readonly string GameMainEntryName = "GameMainEntry";
        /// <summary>
        /// GameLauncher gives this name to the GameObject it creates, and marks DontDestroyOnLoad,
        /// when it enters the UpdateCSharpCode step.
        /// </summary>
        public static readonly string CSharpLoaderName = "CSharpLoader";
        public static readonly string GameAppNamePrefix = "Civil";
        public static readonly string osDir = "Android";
        
        // config the updater version and language.
        public static LanguageType Language = LanguageType.SimpleChinese;

        // this bool control if we need hot update.
        public static readonly bool UpdateMode = true;
        /// <summary>
        /// When UpdateMode is false, LuaScriptLoader marks itself finished at Start without listing
        /// any Lua bundles.
        /// </summary>
        public static readonly bool LuaByteMode = false;
        public static readonly bool UseAssetBundleMode = true;
        public static readonly bool CSharpBundleMode = true;

        private static readonly string LocalAssetServer = "http://192.168.1.158:8080/assetbundles/";
        private static readonly string ReleaseAssetServer = "http://release.assets.example/";
        private static readonly string DistributionAssetServer  = "http://cdn.assets.example/";
        /// <summary>
        /// GameAssetServerURLRoot is built from DistributionAssetServer, so with the current
        /// initializers this property yields true.
        /// </summary>
        public static bool IsDistributionVersion
        {
            get { return GameAssetServerURLRoot.Contains(DistributionAssetServer); }
        }

        // bundle postfix name.
        public static readonly string AssetbundlePostfix  = ".assetbundle";
        /// <summary>
        /// ClearVersionControlFiles appends this suffix to FirstDownloadConfigFile and to
        /// GameServerConfigName to build the local text files it deletes.
        /// </summary>
        public static readonly string TxtFilePostfix      = ".txt";
		
        // big assetbundle need split.
        public static readonly string[] CSharpDLLArray =
        {
        "Utilities", "ProtoStaticTable", "ProtoSerializerStaticData", "ProtoMessage", "ProtobufSerializer", "ToLua", "GameModel", "Network", "PalMain"
        };

        // launcher version no.
        public static string LauncherVersionNo = "1.0.0.0";
        // game resource version no.
        public static string GameVersionNo = "0.5.0.0";

        // important file name.
        public static readonly string FirstDownloadConfigFile = "FirstDownloadConfig";
        /// <summary>
        /// GameServerControl downloads this file as text only when FirstUpdateControl reports
        /// NeedUpdateServerConfig.
        /// </summary>
        public static readonly string GameServerConfigName    = "Config.release";

        // important file locations.
        // android folder.
        public static readonly string GameAssetsVersionFile = String.Empty;
        public static readonly string CSharpDLLAssetbundleFolder = String.Empty;
        public static readonly string GameUIAssetsFolder = String.Empty;

        // game assets server url.
        public static readonly string VersionFile = "version";
        /// <summary>
        /// Evaluates to "version.assetbundle". LuaScriptLoader builds the same local file name from
        /// VersionFile plus AssetbundlePostfix.
        /// </summary>
        public static readonly string BundleVersionFile = VersionFile + AssetbundlePostfix;
        /// <summary>
        /// The root is the distribution server followed by "Civil/", osDir and a fixed versioned
        /// folder. CSAssemblyURL extends this root.
        /// </summary>
        public static readonly string GameAssetServerURLRoot = DistributionAssetServer + "Civil/" + LauncherConst.osDir + "/v20161215/";
        
        // Shader Material asset.
        public static readonly string UIShaderSetName        = "UIShaderSet";
        public static readonly string CustomShaderSetName    = "CustomShaderSet";

        // look up table asset. key: content which was loaded, value: dependencied asset name.
        public static readonly string textureDepend = "textureDepend";
        public static readonly string meshDepend = "meshDepend";
        public static readonly string audioDepend = "audioDepend";
        public static readonly string shaderDepend = "shaderDepend";
        public static readonly string fontDepend = "fontDepend";
        public static readonly string shaderMapping = "shaderMapping";
        
        // launcher ui panel name.
        public static readonly string LauncherLoadingPanelPath    = "Common/LauncherLoadingPanel";
        /// <summary>
        /// Like the other "Common/" entries, this is a path passed to LoadAssets.
        /// UpdateInitLauncherUI loads UICamRoot2DPath and mounts LauncherLoadingPanelPath under it.
        /// </summary>
        public static readonly string AlertWindowPath             = "Common/AlertWindow";
        public static readonly string UICamRoot2DPath             = "Common/UICamRoot2D";
        public static readonly string UICamRoot2DName             = "UICamRoot2D";
        public static readonly string UIPanelRootPath             = "UICamera/Panel";
        public static readonly string UIConfirmPath               = "Common/ConfirmWindow";

        // cs assembly.
        public static readonly string CSAssemblyFolder            = "Assembly/";
        /// <summary>
        /// This is the assembly folder placed under the asset server root.
        /// </summary>
        public static readonly string CSAssemblyURL               = GameAssetServerURLRoot + CSAssemblyFolder;
        /// <summary>
        /// The path is built from Unity's Application.dataPath when the class's static fields are
        /// first initialized.
        /// </summary>
        public static readonly string CSKeyClassPath              = Application.dataPath + "/Src/GameEntry/GameMainLoop.cs";
    }
}
