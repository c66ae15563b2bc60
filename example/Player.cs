// The player: it does the Unity player's part for the scripts in src/ and no more. It builds the
// two scenes that Unity would load from its scene files (not in this repo), fills their serialized
// fields, wires what Unity's inspector wires, runs the frame loop at about 60 frames a second, and
// takes a user's clicks and keys as typed commands, one a line, on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;

static class Player
{
    // Assets outlive scenes, as in Unity.
    static readonly AudioMixer mixer = new AudioMixer("BGM", "SE") { name = "aud_mixer" };
    static readonly AudioClip[] sceneClips = { Clip("Title_BGM", 60), Clip("PositionCheck_BGM", 60) };

    /// <summary>
    /// Scenes are registered, then Engine.Start builds scene 0, and the loop runs one frame per
    /// pass. Commands queued by the reader thread are taken between frames, at most one a pass.
    /// </summary>
    static void Main()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        Directory.SetCurrentDirectory(root);
        Directory.CreateDirectory(Path.Combine(root, "Player_Data", "StreamingAssets"));
        Directory.CreateDirectory(Path.Combine(root, "YOUR_RESOURCES", "BGM"));
        // Init installs the main-thread SynchronizationContext on the calling thread, so it must
        // run on the thread that later calls Engine.Frame and before any scene is built.
        Engine.Init(Path.Combine(root, "Player_Data"), Path.Combine(root, "Saves"));
        // Registration order gives the build index: Title is 0, which Engine.Start loads first,
        // and PositionCheck is 1.
        Engine.AddScene("Title", BuildTitle);
        Engine.AddScene("PositionCheck", BuildPositionCheck);

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            // Console.ReadLine blocks, so input is read on its own thread and the frame loop keeps
            // running while no line has come. CompleteAdding at end of input lets the loop tell
            // "nothing yet" from "nothing more". The thread is a background thread, so it does not
            // hold the process open.
            for (string line; (line = Console.ReadLine()) != null;)
                commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Engine.Start();
        var clock = Stopwatch.StartNew();
        // last is the clock time of the previous frame. waitUntil is the time before which no
        // command is taken; only a wait command moves it forward.
        double last = 0, waitUntil = 0;
        for (bool running = true; running;)
        {
            // While a wait runs, frames go on but commands stay queued. For example, "wait 2"
            // taken at 5.0 s sets waitUntil to 7.0 s, so about 120 frames pass before the next
            // command.
            if (clock.Elapsed.TotalSeconds >= waitUntil)
            {
                if (commands.TryTake(out string command))
                    waitUntil = clock.Elapsed.TotalSeconds + Run(command.Trim());
                else if (commands.IsCompleted)
                    Application.Quit();
            }
            // Sleeping holds the loop near 60 frames a second. For example, with last = 1.000 and
            // now = 1.005, it sleeps (1.0167 - 1.005) * 1000, or 11 ms. Math.Max keeps the sleep
            // at zero when a frame overran.
            Thread.Sleep(Math.Max(0, (int)((last + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000)));
            double now = clock.Elapsed.TotalSeconds;
            // dt is capped at 0.1 s, so a long stall (a slow command, a paused process) gives at
            // most five 0.02 s fixed steps instead of a burst of them.
            running = Engine.Frame((float)Math.Min(now - last, 0.1));
            last = now;
        }
        // Mono's Environment.Exit can deadlock with a thread pool thread that is then waiting for a
        // monitor, as the helper's exit callback may be; all is written, so the process ends here.
        Console.Out.Flush();
        _exit(0);
    }

    /// <summary>
    /// libc's _exit ends the process at once, without .NET shutdown, finalizers or flushing; status
    /// 0 reports success.
    /// </summary>
    [DllImport("libc")]
    static extern void _exit(int status);

    // Runs one command; returns how long the frames should run before the next.
    static double Run(string command)
    {
        // Splitting with RemoveEmptyEntries lets several spaces stand between words.
        string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return 0;
        // rest keeps inner spaces, so names with spaces such as "Main Camera" survive. For "slide
        // BGM_Slider 40", rest is "BGM_Slider 40", name is "BGM_Slider" and number() gives 40.
        string rest = command.Substring(words[0].Length).Trim();
        // slide and choose end with a number after the name.
        string name = rest.Contains(' ') ? rest.Substring(0, rest.LastIndexOf(' ')).Trim() : rest;
        // The number is parsed only when slide or choose calls it, and with the invariant culture,
        // so "0.5" reads the same under any locale.
        Func<float> number = () => float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            // click takes the whole rest as the name, with no trailing number.
            case "click": Click(rest); break;
            case "slide": Use<Slider>(name, s => s.value = number()); break;
            // The float is truncated to an option index, so "choose X 2.9" picks 2. Hide closes
            // the list as picking an item would.
            case "choose": Use<TMP_Dropdown>(name, d => { d.value = (int)number(); d.Hide(); }); break;
            // The key name is matched case-insensitively, so "key escape" gives KeyCode.Escape.
            case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
            case "mouse": Engine.MoveMouse(Point(words)); break;
            case "drag": Drag(Point(words)); break;
            // wait is the only command that returns a nonzero time; its argument is in seconds.
            case "wait": return double.Parse(rest, CultureInfo.InvariantCulture);
            case "show": Show(rest); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown command: " + command); break;
        }
        return 0;
    }

    static Vector3 Point(string[] words) => new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);

    // NAME finds the first object of that name, NAME#k the k-th (from 0).
    static GameObject Find(string name, bool activeOnly)
    {
        // hash > 0 keeps a name that starts with '#' whole. If the text after '#' is no integer,
        // TryParse leaves index at 0 and the name is used unchanged. For example, "Item#2" finds
        // the third object named Item in depth-first order, scene objects before persistent ones.
        int hash = name.LastIndexOf('#'), index = 0;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index))
            name = name.Substring(0, hash);
        return Engine.SceneObjects().Where(g => g.name == name && (!activeOnly || g.activeInHierarchy)).Skip(index).FirstOrDefault();
    }

    // A user's click reaches only what is shown; while the licence canvas is up, only its own buttons.
    static void Use<T>(string name, Action<T> use) where T : Selectable
    {
        // Only active objects are found, so a click on something hidden reports "no ... shown".
        GameObject target = Find(name, true);
        T control = target?.GetComponent<T>();
        Canvas licence = Find("LicenceCanvas", true)?.GetComponent<Canvas>();
        // Any Canvas on the target or above it that is disabled hides the control, as a disabled
        // canvas draws nothing.
        for (Transform t = target?.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Canvas>()?.enabled == false)
                control = null;
        }
        if (control == null)
            Console.WriteLine("no " + typeof(T).Name + " shown: " + name);
        else if (licence != null && licence.enabled && !target.transform.IsChildOf(licence.transform))
            Console.WriteLine("covered by the licence: " + name);
        else if (control.interactable)
            use(control);
    }

    /// <summary>
    /// Walks up through the parents. It is true for the transform itself and false once it passes
    /// the root, whose parent is null.
    /// </summary>
    static bool IsChildOf(this Transform t, Transform parent) => t != null && (t == parent || t.parent.IsChildOf(parent));

    /// <summary>
    /// The kind of control decides the action: a Button runs its onClick, a Toggle flips, and
    /// anything else is treated as a dropdown to open. If it is not a dropdown either, Use reports
    /// "no TMP_Dropdown shown".
    /// </summary>
    static void Click(string name)
    {
        GameObject target = Find(name, true);
        if (target?.GetComponent<Button>() != null)
            Use<Button>(name, b => b.onClick.Invoke());
        else if (target?.GetComponent<Toggle>() != null)
            Use<Toggle>(name, t => t.isOn = !t.isOn);
        else
            Use<TMP_Dropdown>(name, d => d.Show());
    }

    // A drag over the camera's drag area: pointer down, a drag each frame along the way, then exit.
    static void Drag(Vector3 to)
    {
        // The CamraControler's mouse handlers are called directly, so the drag does not depend on
        // what lies under the pointer.
        CamraControler area = UnityEngine.Object.FindObjectOfType<CamraControler>();
        Vector3 from = Input.mousePosition;
        area.MouseDown();
        // The pointer moves a tenth of the way per step, with one frame run after each step. From
        // (0,0) to (100,50) it visits (10,5), (20,10) … (100,50). The eleven frames here run
        // inside the command, apart from the main loop's clock.
        for (int i = 1; i <= 10; i++)
        {
            Engine.MoveMouse(new Vector3(from.x + (to.x - from.x) * i / 10, from.y + (to.y - from.y) * i / 10, 0));
            area.MouseDrag();
            Engine.Frame(1f / 60);
        }
        area.MouseDrag();
        Engine.Frame(1f / 60);
        area.MouseExit();
    }

    static void Show(string name)
    {
        // The mixer is looked up by its asset name, aud_mixer, and both exposed parameters are
        // printed.
        if (name == mixer.name)
        {
            mixer.GetFloat("BGM", out float bgm);
            mixer.GetFloat("SE", out float se);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: BGM={1:F2} SE={2:F2}", name, bgm, se));
            return;
        }
        if (name == "Cursor")
        {
            Console.WriteLine("Cursor: visible=" + Cursor.visible);
            return;
        }
        // Inactive objects are found too, so show also reports what is hidden.
        GameObject g = Find(name, false);
        if (g == null)
        {
            Console.WriteLine("no object: " + name);
            return;
        }
        var parts = new List<string> { "active=" + g.activeInHierarchy };
        Transform t = g.transform;
        // Each component adds at most one entry from the switch, by the first case it matches. The
        // Selectable test after it is separate, so sliders, toggles, buttons and dropdowns also
        // report interactable.
        foreach (Component c in g.GetComponents<Component>())
        {
            switch (c)
            {
                case TMP_Dropdown d:
                    parts.Add("value=" + d.value + " caption=\"" + d.captionText?.text + "\" options=" + d.options.Count);
                    if (d.captionImage != null)
                        parts.Add("captionColor=" + d.captionImage.color);
                    break;
                case TMP_Text text: parts.Add("text=\"" + text.text + "\""); break;
                case Image image: parts.Add("color=" + image.color + " sprite=" + image.sprite?.name + " fill=" + image.fillAmount.ToString("F3", CultureInfo.InvariantCulture) + " clockwise=" + image.fillClockwise); break;
                case Slider slider: parts.Add("value=" + slider.value.ToString(CultureInfo.InvariantCulture) + " min=" + slider.minValue + " max=" + slider.maxValue); break;
                case Toggle toggle: parts.Add("isOn=" + toggle.isOn); break;
                case Canvas canvas: parts.Add("enabled=" + canvas.enabled); break;
                case SpriteRenderer sprite: parts.Add("enabled=" + sprite.enabled); break;
                case AudioSource source: parts.Add("clip=" + source.clip?.name + " playing=" + source.isPlaying + " plays=" + source.playCount); break;
                case ParticleSystem particles: parts.Add("playing=" + particles.isPlaying); break;
            }
            if (c is Selectable selectable)
                parts.Add("interactable=" + selectable.interactable);
        }
        // The cast expects the object's transform to be a RectTransform, as Engine's Copy also
        // does.
        parts.Add("position=" + t.position + " rotation=" + t.eulerAngles + " scale=" + t.localScale + " size=" + ((RectTransform)t).sizeDelta + " children=" + t.childCount);
        Console.WriteLine(name + ": " + string.Join(" ", parts));
    }

    // ---- Scene building: objects are named after the fields they fill, one object a name in a scene.

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>
    /// Find-or-create keeps one object per name in a scene, so the builders and Fill share objects
    /// by name. With no parent it searches the scene but not persistent objects. With a parent it
    /// searches that parent's whole subtree, inactive parts and the parent itself included.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null)
    {
        GameObject g = (parent == null ? Engine.SceneObjects(false) : parent.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject)).FirstOrDefault(o => o.name == name);
        if (g != null)
            return g;
        g = new GameObject(name);
        if (parent != null)
            g.transform.SetParent(parent.transform, false);
        return g;
    }

    static T Get<T>(string name, GameObject parent = null) where T : Component => (T)Get(typeof(T), name, parent);

    static Component Get(Type type, string name, GameObject parent = null)
    {
        GameObject g = Obj(name, parent);
        // Every object already has its transform, so none is added.
        if (type == typeof(Transform) || type == typeof(RectTransform))
            return g.transform;
        Component c = g.GetComponent(type) ?? g.AddComponent(type);
        // A Button gets an Image if it has none, as Unity's UI menu creates a button with its
        // image.
        if (c is Button && g.GetComponent<Image>() == null)
            g.AddComponent<Image>();
        // An AudioSource with no clip gets a one-second clip named after its object, so playing it
        // has something to play. The builders replace it where a length matters (correctSE gets
        // 0.5 s).
        if (c is AudioSource source && source.clip == null)
            source.clip = Clip(name, 1);
        return c;
    }

    static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

    /// <summary>
    /// The search recurses into base types because GetField with these flags does not return
    /// private fields declared by a base class.
    /// </summary>
    static FieldInfo Field(Type type, string field) =>
        type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, field);

    /// <summary>
    /// The script's object is named after its type, for example TitleManager on an object named
    /// "TitleManager".
    /// </summary>
    static T Script<T>(string name = null) where T : MonoBehaviour => Get<T>(name ?? typeof(T).Name);

    static T[] Many<T>(params string[] names) where T : Component => names.Select(n => Get<T>(n)).ToArray();

    static Sprite[] Sprites(params string[] names) => names.Select(n => new Sprite { name = n }).ToArray();

    // Fills every serialized field still empty with an object named after the field.
    static void Fill()
    {
        // Only fields still null are filled, so values set by the builders before Fill win. The
        // script list is taken first because Get and Obj add objects while filling. A script
        // created by this pass is not in that list, so its own fields stay as they are. Value-type
        // fields are never null and are skipped, and strings match no branch.
        foreach (MonoBehaviour script in Engine.SceneObjects(false).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
        {
            // The walk goes type by type with DeclaredOnly, up to MonoBehaviour, so private
            // serialized fields of a script's base classes are filled too.
            for (Type type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // As Unity serializes them: public fields, or non-public ones marked
                    // SerializeField.
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(script) != null)
                        continue;
                    if (typeof(Component).IsAssignableFrom(f.FieldType))
                        f.SetValue(script, Get(f.FieldType, f.Name));
                    else if (f.FieldType == typeof(GameObject))
                        f.SetValue(script, Obj(f.Name));
                    else if (f.FieldType == typeof(Sprite))
                        f.SetValue(script, new Sprite { name = f.Name });
                    else if (f.FieldType.IsArray)
                        f.SetValue(script, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
            }
        }
    }

    static GameObject Prefab(GameObject g)
    {
        // MakePrefab takes the object out of the scene, so it runs nothing until it is
        // instantiated. Returning it lets the call sit inside Set.
        Engine.MakePrefab(g);
        return g;
    }

    static Camera MainCamera()
    {
        var cam = Get<Camera>("Main Camera");
        // This is the tag Unity's Camera.main looks for. z = -10 places the camera in front of
        // objects at z = 0, as in a new Unity scene.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        return cam;
    }

    // A TMP dropdown with its caption and an inactive template holding one item.
    static TMP_Dropdown Dropdown(string name, GameObject parent = null)
    {
        // The children follow the layout of a default TMP dropdown. Names are found within this
        // dropdown's own subtree, so each dropdown gets its own Item.
        var d = Get<TMP_Dropdown>(name, parent);
        d.captionText = Get<TextMeshProUGUI>(name + "_Caption", d.gameObject);
        GameObject template = Obj(name + "_Template", d.gameObject);
        var item = Get<Toggle>("Item", template);
        Get<Image>("Item Background", item.gameObject);
        Get<Image>("Item Checkmark", item.gameObject);
        d.itemText = Get<TextMeshProUGUI>("Item Label", item.gameObject);
        d.template = (RectTransform)template.transform;
        // The template is kept inactive, as in Unity, where the dropdown copies it for its list.
        template.SetActive(false);
        return d;
    }

    // The gaze pointer and trail, and the mute-state button, in both scenes.
    static void BuildGazeAndMute()
    {
        // Built in both scenes because each scene load rebuilds its objects from nothing. The two
        // prefab objects are kept out of the scene; the cover object stays in it.
        var trail = Script<GazeLinkLine_Create>();
        Set(trail, "gazeLinkLine_Obj", Prefab(Get<Image>("gazeLinkLine").gameObject));
        Set(trail, "gazePointer_Obj", Prefab(Get<SpriteRenderer>("gazePointer").gameObject));
        Set(trail, "gazeTraceValueChangeCover_Obj", Get<Image>("gazeTraceValueChangeCover_Obj").gameObject);
        Script<GazePointObjControler>();
        Set(Script<BGM_SE_MuteManagement>(), "muteState_Sprite", Sprites("muteState0", "muteState1", "muteState2", "muteState3"));
    }

    static void ShortcutMenu(Button button)
    {
        // The menu starts hidden, and the button toggles it by its own active flag.
        GameObject menu = Obj("shortcutMenu");
        menu.SetActive(false);
        button.onClick.AddListener(() => menu.SetActive(!menu.activeSelf));
    }

    static void GazeButton(string name) => Get<Button>(name).tag = "exe_awake";

    static void BuildTitle()
    {
        MainCamera();
        var title = Script<TitleManager>();
        Script<Exe_Awake>();
        Script<LicenceAcseptManager>();
        var audio = Script<AudioSetting_Canvas>();
        var bgm = Script<Selected_BGM>();
        Script<HoppingArrow>();
        BuildGazeAndMute();

        GazeButton("gazeButton");
        ShortcutMenu(Get<Button>("shortcutMenuButton"));
        // Index 0 of each pair is the Down button and index 1 the Up button.
        Set(title, "OptionTab_Button", Many<Button>("OptionTab_Button0", "OptionTab_Button1"));
        Set(title, "OptionTab_Panel", new[] { Obj("OptionTab_Panel0"), Obj("OptionTab_Panel1") });
        Set(title, "gazeTraceTime_Btn", Many<Button>("gazeTraceTime_Down", "gazeTraceTime_Up"));
        Set(title, "gazeTraceWidth_Btn", Many<Button>("gazeTraceWidth_Down", "gazeTraceWidth_Up"));
        GameObject dialog = Obj("defalt_dialog_Panel");
        Get<Button>("defalt_dialog_Yes", dialog);
        Get<Button>("defalt_dialog_No", dialog);
        var enable = Get<Slider>("gazeTraceEnable_Slider");
        // The management script is added to the slider's own object rather than to one named after
        // its type, and Set points it at that slider.
        var enableManagement = enable.gameObject.AddComponent<EnableSlider_Management>();
        Set(enableManagement, "enable_Slider", enable);
        enable.onValueChanged.AddListener(v => enableManagement.Slider_ValueChange());
        TMP_Dropdown colour = Dropdown("gazeTraceColor_Dropdown");
        colour.captionImage = Get<Image>("gazeTraceColor_CaptionImage", colour.gameObject);
        // GetComponentInChildren is passed true because the template is inactive; without it,
        // nothing inside would be found.
        colour.itemImage = Get<Image>("Item Image", colour.template.GetComponentInChildren<Toggle>(true).gameObject);
        colour.itemImage.transform.parent.gameObject.AddComponent<GazeTraceDropdownITem>();

        // The name must be LicenceCanvas, because Use looks up that canvas to decide what a click
        // can reach.
        GameObject licence = Get<Canvas>("LicenceCanvas").gameObject;
        Get<Button>("Y_Btn", licence);
        Get<Button>("N_Btn", licence);

        // The audio panel: a slider, a name and a value label, and a level icon in each volume panel.
        GameObject basePanel = Obj("base_panel");
        var back = Get<Button>("backbutton");
        var open = Get<Button>("audiosettingbutton");
        back.onClick.AddListener(audio.BackButton_Push);
        open.onClick.AddListener(audio.AudioSettingButton_Push);
        open.gameObject.SetActive(false);
        string[] mixNames = { "BGM", "SE" };
        var panels = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            // Each listener captures its own k. Captured i would be 2 in every listener once the
            // loop ends.
            int k = i;
            string n = mixNames[i];
            panels[i] = Get<Image>(n + "_Panel", basePanel).gameObject;
            var slider = Get<Slider>(n + "_Slider", panels[i]);
            // Each volume runs in whole steps up to 100 and starts full. The listener is added
            // after the value is set, so setting the starting value calls no handler.
            slider.maxValue = 100;
            slider.wholeNumbers = true;
            slider.value = 100;
            slider.onValueChanged.AddListener(v => audio.ValueChange(k));
            Get<TextMeshProUGUI>(n + "_Name", panels[i]).text = n;
            Get<TextMeshProUGUI>(n + "_Value", panels[i]);
            Get<Image>(n + "_Icon", panels[i]);
            Get<Button>(n + "_Down", panels[i]).onClick.AddListener(() => audio.ValueDown_Button(k));
            Get<Button>(n + "_Up", panels[i]).onClick.AddListener(() => audio.ValueUp_Button(k));
            Get<Button>(n + "_Mute", panels[i]).onClick.AddListener(() => audio.MuteButton(k));
        }
        // Panel 0 is BGM and panel 1 is SE, matching mix_name and the mixer's two exposed
        // parameters.
        Set(audio, "volume_panels", panels);
        Set(audio, "aud_mixer", mixer);
        Set(audio, "vol_images", Sprites("volume0", "volume1", "volume2", "volume3"));
        Set(audio, "mix_name", mixNames);

        // The BGM choice: one dropdown a scene, from a prefab with the scene's name, then the dropdown.
        GameObject entry = new GameObject("BGM_Entry");
        Get<TextMeshProUGUI>("BGM_SceneName", entry);
        Dropdown("BGM_Dropdown", entry);
        Set(bgm, "bgmDropdownObj", Prefab(entry));
        // The scene names and the default clips are parallel arrays: index 0 pairs Title with
        // Title_BGM, and index 1 pairs PositionCheck with PositionCheck_BGM.
        Set(bgm, "sceneBGMEntry", new[] { "Title", "PositionCheck" });
        Set(bgm, "bgmDefaltClip", sceneClips);
        var preview = Get<AudioSource>("defaltbgm_audiosource");
        // The sixty-second preview clip replaces the one-second clip Get gave.
        preview.clip = Clip("Defalt_BGM", 60);
        preview.loop = true;
        Get<AudioSource>("titlebgm_audiosource").loop = true;
        // Fill runs last so that it sees every object and every field set above.
        Fill();
    }

    /// <summary>Scene 1's BGM source plays its clip once the scene has started, as a play-on-awake source does.</summary>
    class PlayOnStart : MonoBehaviour
    {
        /// <summary>
        /// SetBGM must be on the same object; BuildPositionCheck adds it just before this
        /// component.
        /// </summary>
        void Start() => GetComponent<SetBGM>().AudioPlay();
    }

    static void BuildPositionCheck()
    {
        Camera cam = MainCamera();
        var position = Script<EP_PositionManager>();
        var keys = Script<EP_KeyConfig>();
        var camera = Script<CamraControler>();
        var translate = Script<TranslateScript>();
        GameObject bgm = Get<AudioSource>("BGM").gameObject;
        bgm.GetComponent<AudioSource>().loop = true;
        bgm.AddComponent<SetBGM>();
        bgm.AddComponent<PlayOnStart>();
        BuildGazeAndMute();

        GazeButton("gazeBtn");
        ShortcutMenu(Get<Button>("shortcutMenuButton"));
        GameObject interaction = Obj("InteractionObj");
        Get<TextMeshProUGUI>("Interaction_Text", interaction);
        // Moving or turning camAroundObj carries the camera with it. The CamraControler's cam
        // field is set to this same camera.
        cam.transform.SetParent(Obj("camAroundObj").transform);
        Set(camera, "cam", cam);
        Set(translate, "_translateButtonImage_Sprite", Sprites("JP", "EN"));
        Set(translate, "dataTexts", Many<TextMeshProUGUI>("dataText0", "dataText1", "dataText2", "dataText3"));
        Set(translate, "profileTexts", Many<TextMeshProUGUI>("profileText0", "profileText1", "profileText2", "profileText3"));

        // The model: the face and the eyes sit on the body; the marks of a correct posture start hidden.
        GameObject body = Obj("bodyObject");
        // The face and the eyes sit 12.5 units above the body's origin, in the body's local space.
        Obj("faceObject", body).transform.localPosition = new Vector3(0, 12.5f, 0);
        Obj("eyeObject", body).transform.localPosition = new Vector3(0, 12.5f, 0);
        // The ranges are z up to 10, x from -5 to 5, and the angle from -90 to 90.
        Get<Slider>("zPosSlider").maxValue = 10;
        var x = Get<Slider>("xPosSlider");
        x.minValue = -5;
        x.maxValue = 5;
        var angle = Get<Slider>("xAngSlider");
        angle.minValue = -90;
        angle.maxValue = 90;
        foreach (string mark in new[] { "xCorrectImage", "yCorrectImage", "zCorrectImage", "widthCorrectImage2", "distanceCorrectImage2", "heightCorrectImage2", "angleCorrectImage2" })
            Get<Image>(mark).gameObject.SetActive(false);
        Get<AudioSource>("correctSE").clip = Clip("correctSE", 0.5f);
        Fill();
    }
}
