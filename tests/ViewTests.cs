/*
 * Checks the launcher's on-screen pieces without a launch: text lookup by language, the loading
 * panel's labels and progress, and the bounce and slide animations. Each is driven frame by frame
 * with a 1/30 second step.
 */
using System.Collections.Generic;
using Civil;
using Pal;
using UnityEngine;
using Xunit;

public class ViewTests
{
    [Fact]
    public void LauncherTextsInEachLanguage()
    {
        LauncherAssetLoader.LoadTextContents();
        LanguageType[] languages = { LanguageType.SimpleChinese, LanguageType.TraditionalChinese, LanguageType.Korean };
        string[] expected = { "资源下载失败，是否继续？", "資源下載失敗，是否繼續？", "리소스 다운로드에 실패했습니다. 계속하시겠습니까?" };
        for (int i = 0; i < languages.Length; i++)
        {
            LauncherConst.Language = languages[i];
            // Text 100016, the download-failure prompt, is read in each language after switching
            // LauncherConst.Language.
            Assert.Equal(expected[i], LauncherAssetLoader.ReadLauncherContentText(100016));
        }

        // An unknown key gives an empty string and a warning on the console.
        string log = Host.CaptureLog(() => Assert.Equal("", LauncherAssetLoader.ReadLauncherContentText(42)));
        Assert.Contains("Warning:  content text does not contains key 42.", log);
        // Language is static and this test skips Host.Start, so it is set back for later tests.
        LauncherConst.Language = LanguageType.SimpleChinese;
    }

    [Fact]
    public void LoadingScreenShowsTextsAndProgress()
    {
        Host.Start();
        LauncherAssetLoader.LoadTextContents();
        GameObject uiRoot = LoadAssets.LoadAndInstantiateGameObject(LauncherConst.UICamRoot2DPath);
        LauncherLoadingUICtrl ctrl = (LauncherLoadingUICtrl)LoadAssets.CreatePanelAndMountToUICam(uiRoot,
            LauncherConst.LauncherLoadingPanelPath, "LauncherLoadingUICtrl");
        System.Func<string, string> label = path => ctrl.transform.FindChild(path).gameObject.GetComponent<UILabel>().text;

        // The panel is mounted under the root's UICamera/Panel.
        Assert.Same(ctrl.transform, uiRoot.transform.FindChild("UICamera/Panel/LauncherLoadingPanel"));
        Assert.Equal("正在加载游戏资源", label("LoadingContent"));
        Assert.Equal("首次进入游戏需要更新资源，请耐心等待", label("LoadingTips"));
        ctrl.SetTips("tips");
        ctrl.SetUpdateContent("content");
        Assert.Equal(new[] { "tips", "content" }, new[] { label("LoadingTips"), label("LoadingContent") });

        ctrl.SetUpdateProgressRatio(0.256f);
        // The label follows the ratio on a frame, so each set is followed by one; 0.256 shows as
        // 25.6%, with one decimal.
        Engine.RunFrame(1f / 30f);
        Assert.Equal("25.6%", label("ProgressBar/ProgressRatio"));
        Assert.False(ctrl.LoadingShowFinished());
        ctrl.SetUpdateProgressRatio(0.9995f);
        Engine.RunFrame(1f / 30f);
        ctrl.SetUpdateProgressRatio(1f);
        Engine.RunFrame(1f / 30f);
        Assert.Equal("100.0%", label("ProgressBar/ProgressRatio"));
        // Finished is false at 0.256 and true once 1 has been shown.
        Assert.True(ctrl.LoadingShowFinished());
    }

    [Fact]
    public void BounceGrowsAndShrinksThenFadesAndHides()
    {
        Host.Start();
        GameObject window = new GameObject("Window");
        // Components added while the object is inactive get no OnEnable, so activating it later is
        // what starts the bounce.
        window.SetActive(false);
        UIBounceAnimation bounce = window.AddComponent<UIBounceAnimation>();
        bounce.BGSprite = window.AddComponent<UISprite>();
        bounce.BGSprite.color = new Color(1f, 1f, 1f, 0.2f);

        window.SetActive(true);
        // Activation resets the background to full alpha at once.
        Assert.Equal(1f, bounce.BGSprite.color.a);
        List<float> scales = new List<float>();
        for (int frame = 0; frame < 5; frame++)
        {
            Engine.RunFrame(1f / 30f);
            scales.Add(window.transform.localScale.x);
        }
        // The scale rises by 0.05 a frame to 1.1, falls back to 1 and stays there.
        Assert.Equal(new[] { 1.05f, 1.1f, 1.05f, 1f, 1f }, scales, new FloatComparer());

        bounce.SetGameObjectInactive();
        for (int frame = 0; frame < 3; frame++)
        {
            Engine.RunFrame(1f / 30f);
        }
        // The fade takes 0.25 alpha a frame: 1 - 3 × 0.25 = 0.25 after three frames, with the
        // window still active; the fourth frame reaches 0 and hides it.
        Assert.Equal(0.25f, bounce.BGSprite.color.a, 3);
        Assert.True(window.activeSelf);
        Engine.RunFrame(1f / 30f);
        Assert.Equal(0f, bounce.BGSprite.color.a, 3);
        Assert.False(window.activeSelf);
    }

    [Fact]
    public void SlideShowsAndHidesOnEachAxis()
    {
        Host.Start();
        GameObject panel = new GameObject("Panel");
        panel.SetActive(false);
        UISlideAnimation slide = panel.AddComponent<UISlideAnimation>();
        slide.SlideDirection = UISlideAnimation.Direction.Vertical;
        List<string> calls = new List<string>();
        // The open callback sees the panel already active.
        slide.OpenBeforeOpt = () => calls.Add("open before " + panel.activeSelf);
        slide.OpenAfterOpt = () => calls.Add("open after " + panel.transform.localPosition.y);
        slide.CloseAfterOpt = () => calls.Add("close after " + panel.transform.localPosition.x);

        slide.ShowWithAnim();
        Assert.True(slide.isShowingAnim);
        float firstStep = panel.transform.localPosition.y;
        Engine.RunFrame(1f / 30f);
        Assert.True(firstStep - panel.transform.localPosition.y > 630f - firstStep);
        Host.RunUntil(() => !slide.isShowingAnim);
        Assert.True(panel.activeSelf);

        slide.SlideDirection = UISlideAnimation.Direction.Horizontal;
        slide.HideWithAnim();
        Host.RunUntil(() => !slide.isShowingAnim);
        // The show ends at y 0 and the horizontal hide at x 630, and the panel is inactive after
        // the hide.
        Assert.Equal(new[] { "open before True", "open after 0", "close after 630" }, calls);
        Assert.Equal(0f, panel.transform.localPosition.y);
        Assert.False(panel.activeSelf);

        slide.NeedHideObj = false;
        slide.ShowWithAnim();
        Host.RunUntil(() => !slide.isShowingAnim);
        slide.HideWithAnim();
        Host.RunUntil(() => !slide.isShowingAnim);
        // With NeedHideObj false, the hide leaves the panel active.
        Assert.True(panel.activeSelf);
    }

    private class FloatComparer : IEqualityComparer<float>
    {
        public bool Equals(float x, float y)
        {
            return System.Math.Abs(x - y) < 0.0001f;
        }

        public int GetHashCode(float value)
        {
            // Every value hashes alike, so only Equals, within 0.0001, decides.
            return 0;
        }
    }
}
