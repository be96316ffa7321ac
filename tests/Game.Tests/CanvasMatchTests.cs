/*
 * Checks that CanvasMatch sets the CanvasScaler's width/height match from the screen's shape
 * against the 1080x1920 reference: a wider screen gives 1 and a taller one gives 0.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CanvasMatchTests : EngineTest
{
    static float MatchFor(int width, int height)
    {
        Screen.width = width;
        Screen.height = height;
        var go = new GameObject("Canvas");
        // The object stays inactive until both components are on it, so activating it runs
        // CanvasMatch against a scaler that already has its reference resolution.
        go.SetActive(false);
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1080, 1920);
        go.AddComponent<CanvasMatch>();
        go.SetActive(true);
        return scaler.matchWidthOrHeight;
    }

    [Fact]
    public void WiderScreenThanReferenceMatchesHeight()
    {
        Assert.Equal(1f, MatchFor(1440, 1920));
        Assert.Equal(0f, MatchFor(1080, 2340));
    }
}
