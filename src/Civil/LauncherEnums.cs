/**
 * LauncherEnums: launcher steps, assetbundle save modes, languages and effect mount points.
**/

namespace Civil
{
    // launcher steps, in the order GameLauncher runs them.
    public enum LauncherStep
    {
        None = 0,
        InitLauncherUI,
        CheckNetworkStatus,
        CheckLauncherParams,
        UpdateFirstConfigFile,
        ConfirmAssetsUpdate,
        UpdateCSharpCode,
        UpdateAssetbundles,
        LoadLuaScripts,
        UpdateMustUpdateAssets,
        FinishAllSteps,
        Total,
    }

    // where a downloaded assetbundle goes.
    public enum ABSaveMode
    {
        ToFile = 0,
        ToFileText,
        TextContent,
        InMemory,
    }

    // index of a launcher text's language in Common/Content.
    public enum LanguageType
    {
        SimpleChinese = 0,
        TraditionalChinese,
        Korean,
    }

    public enum MountPointType
    {
        None = 0,
        Head,
        Body,
        Foot,
    }
}
