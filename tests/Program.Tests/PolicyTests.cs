/*
 * Pins the numbers that several small layout and policy helpers return for the zoom, weather, map,
 * skill bar and resource-key cases. Each case compares a call with literal expected values. Zoom
 * and weather also keep preferences in ReleaseCacheStore, so their tests read and cycle the stored
 * state, and the weather test toggles it back at the end.
 */
using UnityEngine;
using Xunit;

public class PolicyTests : Sandbox
{
    [Fact]
    public void ZoomIsForcedThenStoredThenBySize()
    {
        // A non-zero third argument wins over the size: 4000x4000 would otherwise give the largest
        // zoom, but 3 is returned.
        Assert.Equal(3, IosZoomProfile.Resolve(4000, 4000, 3));
        Assert.Equal(2, IosZoomProfile.Resolve(1024, 600, IosZoomProfile.ForcedZoom));
        Assert.Equal(3, IosZoomProfile.Resolve(1280, 720, 0));
        Assert.Equal(4, IosZoomProfile.Resolve(1920, 1080, 0));
        // Very large sizes stay at 4 rather than growing further.
        Assert.Equal(4, IosZoomProfile.Resolve(65536, 65536, 0));
        Assert.Equal(3, IosZoomProfile.CyclePreference());
        // After cycling to 3, the stored preference wins over the size even when 0 is passed,
        // where 1920x1080 gave 4 before.
        Assert.Equal(3, IosZoomProfile.Resolve(1920, 1080, 0));
        Assert.Equal(4, IosZoomProfile.CyclePreference());
        Assert.Equal("Mật độ UI: x4", IosZoomProfile.PreferenceLabel);
        // The cycle wraps from 4 back to 0, so the stored preference is cleared again.
        Assert.Equal(0, IosZoomProfile.CyclePreference());
    }

    [Fact]
    public void WeatherCapsParticlesAndFramesAndSkipsLargeForegrounds()
    {
        Assert.Equal(40, MobileWeatherPolicy.ParticleLimit(true, 3, 40));
        // Without the first flag, 3 maps to 6 and 11 to 12, both under the 40 that the true case
        // passes through unchanged.
        Assert.Equal(6, MobileWeatherPolicy.ParticleLimit(false, 3, 40));
        Assert.Equal(12, MobileWeatherPolicy.ParticleLimit(false, 11, 40));
        Assert.Equal(30, MobileWeatherPolicy.FrameHeight(90, 15));
        // A tiny input yields 1 here, not 0.
        Assert.Equal(1, MobileWeatherPolicy.FrameHeight(2, 3));
        Assert.False(MobileWeatherPolicy.SkipForeground(400, 648, 1920, 1080));
        // On a 1080-high screen, a height of 648 (60% of 1080) is kept and 649 is skipped, so the
        // cut lies exactly there.
        Assert.True(MobileWeatherPolicy.SkipForeground(400, 649, 1920, 1080));
        bool before = MobileWeatherPolicy.Enabled;
        MobileWeatherPolicy.Toggle();
        Assert.Equal(before ? 0 : 1, ReleaseCacheStore.GetInt("mobile.weather", -1));
        // With weather off, even a 1x1 foreground is skipped.
        if (!MobileWeatherPolicy.Enabled) Assert.True(MobileWeatherPolicy.SkipForeground(1, 1, 1920, 1080));
        MobileWeatherPolicy.Toggle();
    }

    [Fact]
    public void MapHidesNpcsByTaskAndScalesTransport()
    {
        Assert.False(MapTravelPolicy.ShowNpc(6, 99, 0));
        Assert.False(MapTravelPolicy.ShowNpc(8, 7, 1));
        Assert.True(MapTravelPolicy.ShowNpc(8, 7, 2));
        Assert.False(MapTravelPolicy.ShowNpc(16, 5, 0));
        Assert.True(MapTravelPolicy.ShowNpc(16, 6, 0));
        Assert.Equal(50, MapTravelPolicy.TransportOffset(200, 30, 60));
        Assert.Equal(0, MapTravelPolicy.TransportOffset(200, -5, 0));
        // Extreme inputs saturate at int.MaxValue instead of overflowing.
        Assert.Equal(int.MaxValue, MapTravelPolicy.TransportOffset(int.MaxValue, int.MaxValue, 1));
    }

    [Fact]
    public void SkillBarLabelsAndVisibleSlots()
    {
        Assert.Equal("0", SkillBarLayout.Label(true, true, 9));
        Assert.Equal("11", SkillBarLayout.Label(true, false, 4));
        Assert.Equal("Q", SkillBarLayout.Label(false, true, 0));
        Assert.Equal("3", SkillBarLayout.Label(false, false, 4));
        // Some index and flag combinations have no label and give the empty string.
        Assert.Equal("", SkillBarLayout.Label(true, false, 5));
        Assert.Equal(5, SkillBarLayout.VisibleSlots(new int[5], 10, new int[7], new int[8]));
        Assert.Equal(0, SkillBarLayout.VisibleSlots(null, 10, new int[7], new int[8]));
        Assert.Equal(0, SkillBarLayout.VisibleSlots(new int[5], 0, new int[7], new int[8]));
    }

    [Fact]
    public void ResourceKeysOwnedByTheRelease()
    {
        foreach (string key in new[] { "NR_part", "NRmap", "NRskill", "NRitem42", "music_1", "x4a", "1bgItem5", "4ImgByName_a" })
            Assert.True(PcResourceKeys.IsAsset(key), key);
        // "NRitem" needs a number after it, "x4" needs something after it, and only certain digits
        // may lead "bgItem".
        foreach (string key in new[] { null, "", "NRitem", "NRitemA", "x5a", "x4", "5bgItem1", "1other" })
            Assert.False(PcResourceKeys.IsAsset(key), key ?? "null");
    }
}
