using UnityEngine;

/// <summary>The game tabs: Archer runs Game1, Tab1 runs Game2.</summary>
public enum TabType
{
    Archer,
    Tab1,
    Tab2
}

/// <summary>
/// The start: the behaviour that the engine runs. It creates both games and, each frame, joins
/// the engine's input to the active tab's game, runs that game and paints it. The hidden game
/// keeps handling what its server sends.
/// </summary>
public sealed class Management : MonoBehaviour
{
    public static TabType tab = TabType.Archer;
    private static readonly KeyCode[] gameKeys = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };
    private static readonly int[] gameKeyCodes = { 4, 6, 2, 8 };

    public static void ChangeTab(int index) { tab = (TabType)index; }

    private void Start()
    {
        Application.targetFrameRate = 60;
        int zoom = IosZoomProfile.Resolve(Screen.width, Screen.height, IosZoomProfile.ForcedZoom);
        Game1.mGraphics.zoomLevel = zoom;
        Game2.mGraphics.zoomLevel = zoom;
        MobileRuntimePolicy.Initialize();
        new Game1.Main().start();
        new Game2.Main().start();
    }

    private void Update()
    {
        bool game1 = tab == TabType.Archer;
        int zoom = game1 ? Game1.mGraphics.zoomLevel : Game2.mGraphics.zoomLevel;
        int addY = game1 ? Game1.mGraphics.addYWhenOpenKeyBoard : Game2.mGraphics.addYWhenOpenKeyBoard;
        // Canvas units: screen pixels over the zoom, y from the top, moved by the keyboard offset.
        int x = (int)(Input.mousePosition.x / zoom), y = (int)((Screen.height - Input.mousePosition.y) / zoom) + addY;
        if (!TabSwitchOverlay.HandleInput())
        {
            game1 = tab == TabType.Archer;
            if (game1) Pointer1(x, y); else Pointer2(x, y);
        }
        game1 = tab == TabType.Archer;
        RouteKey(KeyCode.X, game1);
        RouteKey(KeyCode.Escape, game1);
        for (int i = 0; i < gameKeys.Length; i++)
        {
            if (Input.GetKeyDown(gameKeys[i])) { if (game1) Game1.GameCanvas.keyPressedz(gameKeyCodes[i]); else Game2.GameCanvas.keyPressedz(gameKeyCodes[i]); }
            if (Input.GetKeyUp(gameKeys[i])) { if (game1) Game1.GameCanvas.keyReleasedz(gameKeyCodes[i]); else Game2.GameCanvas.keyReleasedz(gameKeyCodes[i]); }
        }
        if (game1) { Game1.Main.main.update(); Game2.Session_ME.gI().update(); }
        else { Game2.Main.main.update(); Game1.Session_ME.gI().update(); }
    }

    private static void Pointer1(int x, int y)
    {
        Game1.GameCanvas.pointerMouse(x, y);
        if (Input.GetMouseButtonDown(0)) Game1.GameCanvas.pointerPressed(x, y);
        else if (Input.GetMouseButton(0)) Game1.GameCanvas.pointerDragged(x, y);
        if (Input.GetMouseButtonUp(0)) Game1.GameCanvas.pointerReleased(x, y);
        if (Input.mouseScrollDelta.y != 0f) Game1.GameCanvas.pXYScrollMouse = Input.mouseScrollDelta.y > 0f ? 1 : -1;
    }

    private static void Pointer2(int x, int y)
    {
        Game2.GameCanvas.pointerMouse(x, y);
        if (Input.GetMouseButtonDown(0)) Game2.GameCanvas.pointerPressed(x, y);
        else if (Input.GetMouseButton(0)) Game2.GameCanvas.pointerDragged(x, y);
        if (Input.GetMouseButtonUp(0)) Game2.GameCanvas.pointerReleased(x, y);
        if (Input.mouseScrollDelta.y != 0f) Game2.GameCanvas.pXYScrollMouse = Input.mouseScrollDelta.y > 0f ? 1 : -1;
    }

    /// <summary>X and Escape go to the menu first; an X press that it does not take opens it.</summary>
    private static void RouteKey(KeyCode key, bool game1)
    {
        if (Input.GetKeyUp(key)) { if (game1) Game1.ServerFeatureUI.RouteMainMenuKey(key, false); else Game2.ServerFeatureUI.RouteMainMenuKey(key, false); }
        if (!Input.GetKeyDown(key)) return;
        if (game1)
        {
            if (!Game1.ServerFeatureUI.RouteMainMenuKey(key, true) && key == KeyCode.X && !Game1.GameCanvas.IsModalInputOpen()) Game1.ServerFeatureUI.OpenMainMenu();
        }
        else if (!Game2.ServerFeatureUI.RouteMainMenuKey(key, true) && key == KeyCode.X && !Game2.GameCanvas.IsModalInputOpen()) Game2.ServerFeatureUI.OpenMainMenu();
    }

    private void OnGUI()
    {
        if (tab == TabType.Archer) Game1.Main.main.paint(); else Game2.Main.main.paint();
    }
}
