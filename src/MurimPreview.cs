/*
 * Two offline Unity behaviours that draw pixel-art sprites from StreamingAssets/MurimPreview with
 * immediate-mode GUI on a 1280x720 virtual canvas. MurimPreview lets the player run and jump one
 * faction's character: Update drives a crouch, airborne and landing timeline, and OnGUI picks
 * atlas frames from that state. MurimSkillRehearsal plays fifteen skill animations, five per
 * faction, against a fixed dummy, either on demand or as an automatic sequence. It logs each stage
 * to the console and to a text file. Both behaviours load their textures in Start and destroy them
 * in OnDestroy.
 */
using System;
using System.IO;
using UnityEngine;

// Self-contained Mobile125 motion room. It deliberately does not depend on
// server UI/resources or create a networked character. Jump-charge, launch,
// apex, fall, and landing poses are real frames from the jump atlas.
public sealed class MurimPreview : MonoBehaviour
{
    /// <summary>
    /// Index 0..2 is the faction, and it is shared by the names and the three texture arrays.
    /// </summary>
    readonly string[] factionKeys = { "chinh-dao", "ma-dao", "ta-dao" };
    readonly string[] factionNames = { "Chính Đạo", "Ma Đạo", "Tà Đạo" };
    readonly Texture2D[] maps = new Texture2D[3];
    readonly Texture2D[] runs = new Texture2D[3];
    readonly Texture2D[] jumps = new Texture2D[3];
    Texture2D sheet, map, runSheet, jumpSheet;
    int faction;
    /// <summary>
    /// x is the character's horizontal centre in canvas units. jump is the height above the ground
    /// line, and velocity is upward speed per second.
    /// </summary>
    float x = 600f, jump, velocity;
    float size = 160f;
    bool autoRun, right = true, moving;
    float runClock;
    /// <summary>
    /// crouchUntil, takeoffAt and landUntil hold Time.time stamps. A crouchUntil of 0 means no jump
    /// is pending.
    /// </summary>
    float crouchUntil;
    float takeoffAt;
    float landUntil;
    string motionName = "Đứng";
    GUIStyle title, label;

    void Start()
    {
        Application.targetFrameRate = 60;
        sheet = Load("all-factions-idle.png");
        for (int i = 0; i < 3; i++)
        {
            runs[i] = Load(factionKeys[i] + "-run.png");
            jumps[i] = Load(factionKeys[i] + "-jump.png");
            maps[i] = Load(factionKeys[i] + "-map.png");
        }
        SetFaction(0);
        Debug.Log("[MurimPreview] Loaded offline room: " + sheet.width + "x" + sheet.height);
    }

    void SetFaction(int index)
    {
        faction = index;
        runSheet = runs[index];
        jumpSheet = jumps[index];
        map = maps[index];
        // Switching faction zeroes the jump state, so a character in mid-air is placed straight
        // back on the ground.
        jump = velocity = crouchUntil = landUntil = runClock = 0f;
        moving = false;
        Debug.Log("[MurimPreview] Faction=" + factionNames[index]);
    }

    void OnDestroy()
    {
        if (sheet != null) Destroy(sheet);
        for (int i = 0; i < 3; i++)
        {
            if (maps[i] != null) Destroy(maps[i]);
            if (runs[i] != null) Destroy(runs[i]);
            if (jumps[i] != null) Destroy(jumps[i]);
        }
    }

    Texture2D Load(string name)
    {
        string path = Path.Combine(Application.streamingAssetsPath, "MurimPreview", name);
        // LoadImage resizes the 2x2 placeholder to the decoded image. Point filtering keeps the
        // pixel-art cells from blending at their edges.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(File.ReadAllBytes(path))) throw new Exception("Invalid preview image: " + name);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        return texture;
    }

    void Update()
    {
        float input = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1f : 0f)
                    - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);
        // With auto-run on and no key held, the character keeps its current facing direction.
        if (autoRun && input == 0f) input = right ? 1f : -1f;
        moving = input != 0f;
        // Horizontal movement pauses during the crouch and landing windows but is allowed in the
        // air. The run animation clock only advances on the ground.
        if (moving && Time.time >= crouchUntil && Time.time >= landUntil)
        {
            // Speed is 200 units per second, about 3.3 units per frame at 60 fps.
            x = Mathf.Clamp(x + input * 200f * Time.deltaTime, 80f, 1200f);
            right = input > 0f;
            if (jump <= 0f) runClock += Time.deltaTime;
            // Clamp pins x at the edges, so auto-run reverses direction there.
            if (autoRun && (x <= 80f || x >= 1200f)) right = !right;
        }
        else if (!moving)
        {
            runClock = 0f;
        }
        if (Input.GetKeyDown(KeyCode.Space)) BeginJump();
        // When the crouch window expires, the character launches at 440 units per second.
        if (crouchUntil > 0f && Time.time >= crouchUntil)
        {
            crouchUntil = 0f;
            velocity = 440f;
            takeoffAt = Time.time;
        }
        // This is Euler integration under a gravity of 1100. Apex is reached after about 0.4 s at
        // roughly 440²/(2·1100) ≈ 88 units.
        if (velocity != 0f || jump > 0f)
        {
            jump += velocity * Time.deltaTime;
            velocity -= 1100f * Time.deltaTime;
            // Touching down clamps the character to the ground and opens a 0.14 s landing window.
            // Running and new jumps wait until it ends.
            if (jump < 0f)
            {
                jump = 0f;
                velocity = 0f;
                landUntil = Time.time + .14f;
            }
        }
        if (Input.GetKeyDown(KeyCode.F1)) SetFaction(0);
        if (Input.GetKeyDown(KeyCode.F2)) SetFaction(1);
        if (Input.GetKeyDown(KeyCode.F3)) SetFaction(2);
        if (Input.GetKeyDown(KeyCode.Escape)) Application.Quit();
    }

    void BeginJump()
    {
        // A jump starts only from rest on the ground, with no crouch pending and the landing
        // window over. It begins with a 0.12 s crouch.
        if (jump <= 0f && velocity == 0f && crouchUntil == 0f && Time.time >= landUntil)
        {
            crouchUntil = Time.time + .12f;
        }
    }

    void OnGUI()
    {
        // Every rect is given in 1280x720 units. On a 1920x1080 screen both scale factors are 1.5.
        GUI.matrix = Matrix4x4.Scale(new Vector3(Screen.width / 1280f, Screen.height / 720f, 1f));
        if (map != null) GUI.DrawTexture(new Rect(0, 0, 1280, 720), map, ScaleMode.StretchToFill);
        // The styles are built lazily here because GUI.skin is only available inside OnGUI.
        if (title == null)
        {
            title = new GUIStyle(GUI.skin.label) { fontSize = 25, fontStyle = FontStyle.Bold };
            label = new GUIStyle(GUI.skin.label) { fontSize = 17 };
        }
        GUI.Box(new Rect(12, 12, 1256, 114), "");
        GUI.Label(new Rect(28, 20, 1200, 34), "MURIM • " + factionNames[faction] + " — phòng thử chuyển động", title);
        GUI.Label(new Rect(28, 60, 1200, 26), "A/D hoặc ←/→: chạy   •   Space: nhảy   •   F1/F2/F3: đổi hệ   •   Esc: thoát", label);
        GUI.Label(new Rect(28, 88, 1200, 27), "Bản thử chuyển động: 6 khung chạy + 6 pose nhảy. Skill kiểm tra sau.", label);
        if (sheet != null)
        {
            Texture2D active = sheet;
            // The idle sheet is 3x1 and frame = faction picks that faction's pose. The run and
            // jump sheets are 3x2, giving six frames.
            int frame = faction, columns = 3, rows = 1;
            motionName = "Đứng";
            if (crouchUntil > Time.time)
            {
                active = jumpSheet; frame = 0; rows = 2; motionName = "Lấy đà";
            }
            else if (jump > 0f || velocity > 0f)
            {
                active = jumpSheet; rows = 2;
                // For the first 0.1 s after takeoff the frame is 1. It is 3 while |velocity| < 70
                // (roughly 0.34–0.46 s after launch), 2 while rising and 4 while falling.
                frame = (Time.time - takeoffAt) < .1f ? 1 : Mathf.Abs(velocity) < 70f ? 3 : velocity > 0 ? 2 : 4;
                motionName = new[] { "Lấy đà", "Bật nhảy", "Bay lên", "Đỉnh nhảy", "Rơi xuống", "Tiếp đất" }[frame];
            }
            else if (Time.time < landUntil)
            {
                active = jumpSheet; frame = 5; rows = 2; motionName = "Tiếp đất";
            }
            else if (moving)
            {
                // The run cycle plays at 10 frames per second. With runClock at 0.75, (int)7.5 % 6
                // gives frame 1, the second frame.
                active = runSheet; rows = 2; frame = (int)(runClock * 10f) % 6; motionName = "Chạy • khung " + (frame + 1) + "/6";
            }
            // Frame 4 on a 3-column sheet maps to column 1, row 1.
            int col = frame % columns, row = frame / columns;
            // feet is the fraction of a cell's height where the sprite's feet sit, so the cell
            // bottom lands on the ground line. With size 160, feet .94, ground 570 and jump 0, the
            // top is at 419.6.
            float feet = active == sheet ? 0.902f : active == jumpSheet ? .988f : .94f;
            // Faction 2's map uses a higher ground line.
            float ground = faction == 2 ? 520f : 570f;
            Rect r = new Rect(x - size * 0.5f, ground - jump - size * feet, size, size);
            Matrix4x4 oldMatrix = GUI.matrix;
            // Mirroring about the feet point flips the sprite to face left without moving it; the
            // pivot is taken to screen space through the canvas scale, and the saved matrix is
            // restored after drawing.
            if (!right) GUIUtility.ScaleAroundPivot(new Vector2(-1f, 1f), GUI.matrix.MultiplyPoint3x4(new Vector3(x, ground - jump, 0f)));
            GUI.DrawTextureWithTexCoords(r, active,
                new Rect((float)col / columns, 1f - (float)(row + 1) / rows, 1f / columns, 1f / rows), true);
            GUI.matrix = oldMatrix;
        }
        GUI.Box(new Rect(12, 604, 1256, 104), "");
        autoRun = GUI.Toggle(new Rect(28, 628, 230, 28), autoRun, "Tự chạy qua lại để xem");
        if (GUI.Button(new Rect(280, 618, 220, 36), "Nhảy thử")) BeginJump();
        for (int i = 0; i < 3; i++)
            if (GUI.Button(new Rect(530 + i * 240, 618, 225, 36), (i == faction ? "● " : "") + factionNames[i])) SetFaction(i);
        GUI.Label(new Rect(24, 670, 170, 25), "Ba hệ • v1", label);
        GUI.Label(new Rect(205, 668, 250, 27), "Kích thước nhân vật", label);
        // The slider sets the drawn cell size between 96 and 240 units. Placement scales with it
        // through feet.
        size = GUI.HorizontalSlider(new Rect(440, 678, 190, 20), size, 96f, 240f);
        GUI.Label(new Rect(680, 668, 550, 27), "Đang xem: " + motionName, label);
    }
}

// Non-network exhaustive visual rehearsal. Server skill resources are not
// downloaded, no combat packet is sent, and the character is not persisted.
// The dummy is fixed in place and "hits" are local presentation events only.
public sealed class MurimSkillRehearsal : MonoBehaviour
{
    readonly string[] factions = { "Chính Đạo", "Ma Đạo", "Tà Đạo" };
    readonly string[] keys = { "chinh-dao", "ma-dao", "ta-dao" };
    /// <summary>
    /// The fifteen skills are indexed by id. id / 5 is the owning faction and id % 5 is the slot,
    /// matching skillKeys and splits.
    /// </summary>
    readonly string[] names = {
        "Hàng Long Quyền", "Thái Cực Chưởng", "Kim Quang Trấn Hồn", "Bạo Khí Quyết", "Thiên Kiếm Quyết",
        "Huyết Ma Quyền", "Huyết Sát Công", "Ma Khí Hồi Nguyên", "Thiên Ma Biến", "Huyết Ma Tự Bạo",
        "Độc Long Quyền", "Vạn Độc Chưởng", "Hồi Xuân Thuật", "Hộ Thể Độc Cương", "Triệu Hồi Độc Nhân"
    };
    readonly string[] skillKeys = {
        "hang-long-quyen", "thai-cuc-chuong", "kim-quang-tran-hon", "bao-khi-quyet", "thien-kiem-quyet",
        "huyet-ma-quyen", "huyet-sat-cong", "ma-khi-hoi-nguyen", "thien-ma-bien", "huyet-ma-tu-bao",
        "doc-long-quyen", "van-doc-chuong", "hoi-xuan-thuat", "ho-the-doc-cuong", "trieu-hoi-doc-nhan"
    };
    readonly Texture2D[] maps = new Texture2D[3];
    readonly Texture2D[] runs = new Texture2D[3];
    /// <summary>
    /// Each skill atlas has 4 columns. Its top band, splits[id] pixels tall, holds character poses,
    /// and the rest below holds effect frames.
    /// </summary>
    readonly Texture2D[] skills = new Texture2D[15];
    /// <summary>
    /// Every texture created by Load is recorded here so OnDestroy can free them all.
    /// </summary>
    readonly System.Collections.Generic.List<Texture2D> owned =
        new System.Collections.Generic.List<Texture2D>();
    readonly int[] splits = { 452, 477, 455, 488, 480, 490, 485, 485, 455, 480, 473, 490, 501, 456, 450 };
    Texture2D idle, dummy;
    GUIStyle title, label, small;
    /// <summary>
    /// casting is -1 when idle. completedMask sets bit id for each finished cast, so all fifteen
    /// give 32767.
    /// </summary>
    int faction, casting = -1, nextId, completedMask;
    /// <summary>
    /// hitAt starts far in the past so the dummy does not shake or tint on the first frames.
    /// </summary>
    float x = 520f, fromX, castAt, hitAt = -100f, nextAt;
    bool auto = true;
    const float TargetX = 940f, Duration = 2.8f;
    bool contact;
    string eventLog;

    // Writes each rehearsal event to the console and the local event log.
    void Note(string message)
    {
        Debug.Log(message);
        // Before Start sets eventLog, messages go only to the console.
        if (eventLog != null)
            File.AppendAllText(eventLog, DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
    }

    float Ground { get { return faction == 2 ? 520f : 570f; } }

    void Start()
    {
        Application.targetFrameRate = 60;
        Screen.SetResolution(1280, 720, false);
        eventLog = Path.GetFullPath(Path.Combine(Application.dataPath,
            "..", "rehearsal-events.log"));
        // The log beside the data folder is overwritten on every run.
        File.WriteAllText(eventLog, "Murim offline visual rehearsal " +
            DateTime.Now.ToString("s") + Environment.NewLine);
        idle = Load("all-factions-idle.png");
        dummy = Load("training-dummy.png");
        for (int i = 0; i < 3; i++)
        {
            maps[i] = Load(keys[i] + "-map.png");
            runs[i] = Load(keys[i] + "-run.png");
        }
        for (int i = 0; i < 15; i++) skills[i] = Load("skills/" + skillKeys[i] + ".png");
        nextAt = Time.time + 2f;
        Note("[MurimSkills] READY 15 skills + dummy, offline visual demonstration");
    }

    Texture2D Load(string file)
    {
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!tex.LoadImage(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath,
            "MurimPreview", file)))) throw new Exception("Invalid image " + file);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        owned.Add(tex);
        return tex;
    }

    // Destroying the loaded textures on exit avoids native asset leaks
    // from repeated runs.
    void OnDestroy()
    {
        foreach (Texture2D tex in owned) if (tex != null) Destroy(tex);
    }

    /// <summary>
    /// Support skills produce no dummy contact.
    /// </summary>
    bool Support(int id) { return id == 7 || id == 8 || id == 12 || id == 13; }
    /// <summary>
    /// Skills 0, 5 and 10 (the first slot of each faction) and skill 3 are treated as melee.
    /// </summary>
    bool Melee(int id) { return id % 5 == 0 || id == 3; }

    void Cast(int id)
    {
        // Casting switches to the skill's owning faction. fromX is the start point for the
        // approach.
        faction = id / 5; casting = id; castAt = Time.time; fromX = x; contact = false;
        Note("[MurimSkills] START " + id + " " + names[id] +
            (Support(id) ? " self/support" : " dummy target"));
    }

    void All()
    {
        // Restarts the full sequence from skill 0 after 0.25 s, clearing the completion mask.
        nextId = 0; completedMask = 0; auto = true; casting = -1; nextAt = Time.time + .25f;
        Note("[MurimSkills] AUTO START");
    }

    void Choose(int f) { auto = false; casting = -1; faction = f; }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) Application.Quit();
        if (Input.GetKeyDown(KeyCode.F1)) Choose(0);
        if (Input.GetKeyDown(KeyCode.F2)) Choose(1);
        if (Input.GetKeyDown(KeyCode.F3)) Choose(2);
        // Alpha1..Alpha5 are consecutive KeyCode values, so keys 1–5 map to slots 0–4 of the
        // current faction.
        for (int i = 0; i < 5; i++) if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            { auto = false; Cast(faction * 5 + i); }

        if (auto && casting < 0 && Time.time >= nextAt)
        {
            // In auto mode the next skill starts once the previous cast has ended and nextAt has
            // passed. After the fifteenth, the mask is logged and auto mode ends.
            if (nextId < 15) Cast(nextId++);
            else { auto = false; Note("[MurimSkills] ALL 15 COMPLETED mask=" + completedMask); }
        }
        if (casting < 0) return;

        float t = Time.time - castAt;
        // Approach a close, readable range before the strike or support move.
        float target = Melee(casting) ? 825f : casting == 9 ? 780f : 610f;
        // The actor glides to its range over 0.55 s. From 520 toward 825 at t = .275 it stands at
        // 672.5.
        x = Mathf.Lerp(fromX, target, Mathf.Clamp01(t / .55f));
        float releaseAt = casting == 14 ? 2.2f : Melee(casting) ? 1.4f : 1.65f;
        // contact fires once per cast. For support skills it only latches the flag, without a
        // dummy hit.
        if (!contact && t >= releaseAt)
        {
            contact = true;
            if (!Support(casting)) { hitAt = Time.time; Note("[MurimSkills] DUMMY CONTACT " + casting); }
        }
        if (t >= Duration)
        {
            // Manual casts set their bit too. nextAt adds a 0.7 s gap before the next automatic
            // cast.
            completedMask |= 1 << casting;
            Note("[MurimSkills] COMPLETE " + casting + " " + names[casting]);
            casting = -1; nextAt = Time.time + .7f;
        }
    }

    void Cell(Texture2D tex, int col, int row, int cols, int rows, Rect rect)
    {
        GUI.DrawTextureWithTexCoords(rect, tex,
            new Rect((float)col / cols, 1f - (float)(row + 1) / rows, 1f / cols, 1f / rows), true);
    }

    void DrawActor()
    {
        float t = Time.time - castAt;
        Texture2D tex = idle;
        int col = faction, cols = 3, rows = 1;
        float feet = .902f;
        if (casting >= 0 && t < .55f)
        {
            // During the approach the actor uses the faction's run sheet at 10 frames per second.
            tex = runs[faction]; col = (int)(t * 10) % 6; rows = 2; feet = .94f;
        }
        else if (casting >= 0)
        {
            // Fit each 4-frame atlas into one readable 144 px cell.
            float u = t - .55f;
            tex = skills[casting];
            // Pose columns change at 0.30, 0.65 and 1.55 s after the approach ends.
            col = u < .30f ? 0 : u < .65f ? 1 : u < 1.55f ? 2 : 3;
            // This scales the character band so one frame is 144 units wide. With a
            // 1024-pixel-wide atlas and splits 480, the height is 144·480/256 = 270.
            float height = 144f * splits[casting] / (tex.width / 4f);
            // band is the character band's share of the texture height, sampled from the top (v
            // from 1 - band to 1).
            float band = (float)splits[casting] / tex.height;
            GUI.DrawTextureWithTexCoords(new Rect(x - 72, Ground - height, 144, height), tex,
                new Rect(col / 4f, 1f - band, .25f, band), true);
            return;
        }
        Cell(tex, col % cols, col / cols, cols, rows, new Rect(x - 80, Ground - 160f * feet, 160, 160));
    }

    void DrawEffects()
    {
        if (casting < 0) return;
        float t = Time.time - castAt - .55f;
        // Effects show from 0.28 to 2.18 s after the approach, which is 0.83 to 2.73 s after the
        // cast starts.
        if (t < .28f || t > 2.18f) return;
        int col = t < .60f ? 0 : t < .90f ? 1 : t < 1.55f ? 2 : 3;
        // p goes from 0 to 1 between 0.65 and 1.1 s. It drives the travel toward the dummy and
        // skill 9's growth.
        float p = Mathf.Clamp01((t - .65f) / .45f), tx = x, ty = Ground - 65f, size = 160f;
        if (Melee(casting)) { tx = Mathf.Lerp(x + 45f, 930f, p); ty = Ground - 73f; size = 120f; }
        else if (casting == 1 || casting == 6 || casting == 11) { tx = Mathf.Lerp(x + 40f, TargetX, p); size = 135f; }
        else if (casting == 2) { tx = TargetX; ty = Ground - 78f; size = 170f; }
        else if (casting == 4) { tx = Mathf.Lerp(x + 30f, TargetX, p); ty = Ground - 125f + p * 55f; size = 170f; }
        else if (casting == 9) { size = 390f * Mathf.Lerp(.35f, 1f, p); }
        else if (casting == 14) { tx = t < 1f ? x + 130f : Mathf.Lerp(x + 130f, 905f, Mathf.Clamp01((t - 1f) / .7f)); size = 155f; }
        else if (casting == 7 || casting == 12) { ty = Ground - 55f; size = 125f; }
        else { size = 200f; ty = Ground - 72f; }

        Texture2D tex = skills[casting];
        // split is the effect band's share of the texture height, sampled from the bottom (v from
        // 0 to split).
        float split = (float)(tex.height - splits[casting]) / tex.height;
        // Uses the same width-based scaling as the actor, so an effect drawn 160 wide keeps the
        // atlas frame's aspect ratio.
        float height = size * (tex.height - splits[casting]) / (tex.width / 4f);
        GUI.DrawTextureWithTexCoords(new Rect(tx - size / 2, ty - height / 2, size, height), tex,
            new Rect(col / 4f, 0f, .25f, split), true);
    }

    void OnGUI()
    {
        GUI.matrix = Matrix4x4.Scale(new Vector3(Screen.width / 1280f, Screen.height / 720f, 1f));
        if (title == null)
        {
            title = new GUIStyle(GUI.skin.label) { fontSize = 24, fontStyle = FontStyle.Bold };
            label = new GUIStyle(GUI.skin.label) { fontSize = 16 };
            small = new GUIStyle(GUI.skin.label) { fontSize = 14 };
        }
        if (maps[faction] != null) GUI.DrawTexture(new Rect(0, 0, 1280, 720), maps[faction], ScaleMode.StretchToFill);
        if (dummy != null)
        {
            // Brief local impact feedback. No simulated or networked damage.
            float dt = Time.time - hitAt; float shake = dt < .4f ? Mathf.Sin(dt * 65f) * (1 - dt / .4f) * 5 : 0;
            Color old = GUI.color; if (dt < .16f) GUI.color = new Color(1f, .55f, .45f, 1);
            // The dummy is 170 units wide from x 855, so its centre is at TargetX (940).
            GUI.DrawTexture(new Rect(855f + shake, Ground - 160f, 170, 170), dummy, ScaleMode.ScaleToFit, true);
            GUI.color = old;
            GUI.Label(new Rect(845f, Ground + 14f, 230, 25), "Bù nhìn gỗ • mục tiêu thử", small);
        }
        if (idle != null) { DrawActor(); DrawEffects(); }

        GUI.Box(new Rect(12, 12, 1256, 108), "");
        GUI.Label(new Rect(28, 18, 1200, 32), "MURIM • " + factions[faction] + " • thử skill với bù nhìn gỗ", title);
        GUI.Label(new Rect(28, 54, 1200, 25), "1–5: chọn chiêu • F1/F2/F3: đổi hệ • Esc: thoát", label);
        GUI.Label(new Rect(28, 81, 1220, 25), "Trình diễn hình ảnh offline: phản ứng trúng đòn minh họa, chưa có sát thương hoặc cơ chế chiến đấu thật.", label);

        GUI.Box(new Rect(12, 594, 1256, 114), "");
        for (int i = 0; i < 5; i++) if (GUI.Button(new Rect(24 + i * 247, 605, 235, 32),
            (i + 1) + " • " + names[faction * 5 + i])) { auto = false; Cast(faction * 5 + i); }
        if (GUI.Button(new Rect(24, 646, 190, 30), "Chạy tất cả 15 skill")) All();
        // Stop ends both auto mode and the current cast, without marking it complete.
        if (GUI.Button(new Rect(222, 646, 100, 30), "Dừng")) { auto = false; casting = -1; }
        for (int i = 0; i < 3; i++) if (GUI.Button(new Rect(335 + i * 140, 646, 130, 30), factions[i])) Choose(i);
        GUI.Label(new Rect(770, 646, 480, 25), (auto ? "Tự diễn " + nextId + "/15 • " : "") +
            (casting >= 0 ? names[casting] : "Chờ chọn chiêu"), small);
        GUI.Label(new Rect(24, 682, 1200, 22), "Hồi phục/hộ thể hiển thị trên nhân vật. Chiêu tấn công hướng tới bù nhìn. Skill art v1.", small);
    }
}
