/*
 * Starts both games with no server, and runs the preview and rehearsal components, checking what
 * the player sees and what they record. StartOffline points both games at port 1 on loopback and
 * dismisses the connection failure dialog, so each test starts from the same offline state. Checks
 * cover tab switching, the X menu's press rules, the mobile sleep and icon-cache policy, the
 * preview room's poses and faction, and a rehearsal log written under Application.dataPath.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests : Sandbox
{
    /// <summary>The games start against a port with no server, and the player closes the failure dialog.</summary>
    static void StartOffline()
    {
        // Port 1 on loopback has no server, so the connection fails quickly.
        ReleaseCacheStore.SetString("game1.server", "127.0.0.1:1");
        ReleaseCacheStore.SetString("game2.server", "127.0.0.1:1");
        Play.ResetGames();
        new GameObject("Management").AddComponent<Management>();
        Assert.True(Play.WaitFor("Không thể kết nối"));
        Play.Click("OK");
    }

    [Fact]
    public void TabButtonSwitchesBetweenTheGames()
    {
        StartOffline();
        Assert.True(Game1.Main.started && Game2.Main.started);
        // The "96x96" item is the tab button, and it is clicked near its corner.
        Rect button = GUI.items.Last(i => i.text == "96x96").rect;
        Play.ClickAt(button.x + 4, button.y + 4);
        Assert.Equal(TabType.Tab1, Management.tab);
        // Game2's failure dialog waits on its own tab.
        Assert.True(Play.WaitFor("Không thể kết nối"));
        Play.Click("OK");
        // A second click on the same button returns to the Archer tab.
        Play.ClickAt(button.x + 4, button.y + 4);
        Assert.Equal(TabType.Archer, Management.tab);
    }

    [Fact]
    public void XOpensTheMainMenuAndOnlyAFreshPressClosesIt()
    {
        StartOffline();
        Play.Key(KeyCode.X, true);
        Assert.True(Game1.ServerFeatureUI.IsMainMenuOpen());
        Assert.True(Play.Shows("Vòng quay") && Play.Shows("Dự đoán"));
        Play.Frames(3);
        Play.Key(KeyCode.X, false);
        // Holding X for three frames and then releasing it keeps the menu open: the press opened
        // it and the release is ignored.
        Assert.True(Game1.ServerFeatureUI.IsMainMenuOpen());
        Play.Tap(KeyCode.Escape);
        Assert.False(Game1.ServerFeatureUI.IsMainMenuOpen());
        Play.Tap(KeyCode.X);
        Play.Key(KeyCode.X, true);
        // A tap opens the menu again, and the next fresh X press closes it.
        Assert.False(Game1.ServerFeatureUI.IsMainMenuOpen());
        Play.Key(KeyCode.X, false);
        // Releasing that press does not reopen the menu.
        Assert.False(Game1.ServerFeatureUI.IsMainMenuOpen());
    }

    [Fact]
    public void MobilePolicyKeepsTheScreenAwakeAndTrimsIdleIconsOnLowMemory()
    {
        Application.platform = RuntimePlatform.Android;
        StartOffline();
        // On Android the policy keeps the screen awake from the start.
        Assert.Equal(SleepTimeout.NeverSleep, UnityEngine.Screen.sleepTimeout);
        // The policy waits while a game is still loading; Game2's failure arrives on its own.
        for (int i = 0; i < 200 && Game2.Char.isLoadingMap; i++) { System.Threading.Thread.Sleep(10); Play.Frames(1); }
        // Draws one small image so that the icon cache holds an entry to trim.
        Game1.SmallImage.drawSmallImage(new Game1.mGraphics(), 100, 0, 0, 0, 0);
        // Moving real time 20 s forward makes the cached icon idle before low memory is raised.
        Time.realtimeSinceStartup += 20f;
        Application.RaiseLowMemory();
        Play.Frames(1);
        // After the low-memory pass, a further trim with -1 reports 0.
        Assert.Equal(0, Game1.SmallImage.TrimMobileIconCache(-1f));
        MobileRuntimePolicy.ToggleScreenAwake();
        // Toggling the option gives control of screen sleep back to the system setting.
        Assert.Equal(SleepTimeout.SystemSetting, UnityEngine.Screen.sleepTimeout);
    }

    [Fact]
    public void PreviewRoomJumpsThroughItsPosesAndSwitchesFaction()
    {
        MurimPreview preview = new GameObject("MurimPreview").AddComponent<MurimPreview>();
        Play.Frames(1);
        Play.Tap(KeyCode.Space);
        string seen = "";
        // Records the last drawn text on each of 90 frames, long enough for the whole jump to pass
        // through its poses.
        for (int i = 0; i < 90; i++) { Play.Frames(1); seen += GUI.items.Last().text + "|"; }
        Assert.Contains("Lấy đà", seen);
        Assert.Contains("Đỉnh nhảy", seen);
        Assert.Contains("Tiếp đất", seen);
        Assert.EndsWith("Đang xem: Đứng|", seen);
        Play.Tap(KeyCode.F3);
        // F3 switches the preview to the other faction's label.
        Assert.True(Play.Shows("MURIM • Tà Đạo"));
        // Facing left on a wider screen, the mirrored sprite stays centred on the character.
        UnityEngine.Screen.width = 1920;
        Play.Tap(KeyCode.A);
        Rect sprite = GUI.items.Last(i => i.kind == "Texture").rect;
        float x = (float)typeof(MurimPreview).GetField("x", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview);
        // At 1920 wide against the 1280 design width, the scale is 1.5, so the sprite centre must
        // sit at x times 1.5, within one pixel.
        Assert.Equal(x * 1.5f, sprite.x + sprite.width / 2, 1f);
    }

    [Fact]
    public void RehearsalRunsAllFifteenSkillsAndLogsThem()
    {
        new GameObject("MurimSkillRehearsal").AddComponent<MurimSkillRehearsal>();
        // 3600 frames at 1/60 s each give the rehearsal a minute of game time.
        Play.Frames(60 * 60);
        string log = File.ReadAllText(Path.Combine(Application.dataPath, "..", "rehearsal-events.log"));
        Assert.Contains("[MurimSkills] START 14 Triệu Hồi Độc Nhân", log);
        // 32767 is 2^15 − 1, one bit set for each of the fifteen skills.
        Assert.Contains("[MurimSkills] ALL 15 COMPLETED mask=32767", log);
    }
}
