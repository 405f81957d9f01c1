/*
 * Checks three separate parts of the launcher. ShaderManager is checked for how it resolves a name
 * across its built-in and custom lists and its fallbacks. VersionControlElement is checked for how
 * it parses, rewrites and rejects $-separated version and MD5 lines. The last check is that adding
 * an AttackTargetConfig also brings an EffectMountPoint aimed at the object's own transform.
 */
using Civil;
using UnityEngine;
using Xunit;

public class CommonTests
{
    [Fact]
    public void ShaderLookupOrder()
    {
        ShaderManager manager = ShaderManager.Instance;
        Shader builtIn = Shader.Find("Unlit/Texture");
        manager.AddCustomShader(Shader.Find("Unlit/Texture"));
        manager.AddBuildInShader(builtIn);
        Shader custom = Shader.Find("Unlit/Transparent");
        custom.name = "Custom/Toon";
        manager.AddCustomShader(custom);

        Assert.Same(builtIn, manager.FindShader("Unlit/Texture"));
        Assert.Same(custom, manager.FindShader("Custom/Toon"));
        // Neither list holds these names: an unregistered one still resolves by itself, a missing
        // custom one falls back to Diffuse, and an empty name gives null.
        Assert.Equal("Specular", manager.FindShader("Specular").name);
        Assert.Equal("Diffuse", manager.FindShader("Custom/Missing").name);
        Assert.Null(manager.FindShader(""));
    }

    [Fact]
    public void VersionAndMD5Lines()
    {
        VersionControlElement element = VersionControlElement.CreateVersionControlElement("Lua_main$Lua/main$201612150900$2$3");
        Assert.Equal("Lua_main$Lua/main$201612150900$2$3", element.VersionContent);
        // A version line has five fields; the third becomes the given stamp, the fourth becomes 4,
        // and -1 leaves the fifth at 3.
        element.Reflesh(4, -1, "201701010000");
        Assert.Equal("Lua_main$Lua/main$201701010000$4$3", element.VersionContent);
        element.Reflesh();
        Assert.Matches(@"^Lua_main\$Lua/main\$\d{12}\$4\$3$", element.VersionContent);

        VersionControlElement md5 = VersionControlElement.CreateMD5Element("ab12$Assets/UI/login.png$9e107d9d372bb6826bd81d3542a419d6");
        Assert.Equal("ab12$Assets/UI/login.png$9e107d9d372bb6826bd81d3542a419d6", md5.MD5Content);
        // Too few fields, three for a version line or two for an MD5 line, give null instead of an
        // element.
        Assert.Null(VersionControlElement.CreateVersionControlElement(""));
        Assert.Null(VersionControlElement.CreateVersionControlElement("Lua_main$Lua/main$201612150900"));
        Assert.Null(VersionControlElement.CreateMD5Element("ab12$Assets/UI/login.png"));
        Assert.Null(new VersionControlElement().VersionContent);
    }

    [Fact]
    public void AttackTargetBringsItsMountPoint()
    {
        Host.Start();
        GameObject target = new GameObject("Target");
        target.AddComponent<AttackTargetConfig>();
        Assert.Same(target.transform, target.GetComponent<EffectMountPoint>().Point);
    }
}
