/*
 * Checks that UIFrameAnimation shows the prefix plus frame 1 as soon as it is enabled, then
 * advances one frame per 1/fps seconds and wraps from the last frame back to 1.
 */
using UnityEngine;
using Xunit;

public class FrameAnimationTests : SceneTest
{
    [Fact]
    public void FrameAnimationCyclesItsOneBasedFrameNames()
    {
        GameObject go = new GameObject("anim");
        go.SetActive(false);
        UISprite sprite = go.AddComponent<UISprite>();
        UIFrameAnimation anim = go.AddComponent<UIFrameAnimation>();
        anim.namePrefix = "a";
        anim.frameCount = 3;
        anim.fps = 4;
        go.SetActive(true);
        Assert.Equal("a1", sprite.spriteName);
        string seen = "";
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.Frame(0.3f);
            seen += sprite.spriteName + " ";
        }
        // At 4 fps a frame lasts 0.25 s, so steps ending at 0.3, 0.6, 0.9 and 1.2 s show frames 2,
        // 3, 1 and 2.
        Assert.Equal("a2 a3 a1 a2 ", seen);
    }
}
