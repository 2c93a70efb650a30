// Stands in for the Unity player and its scenes: it calls the scripts' BeforeSceneLoad methods,
// builds the scene as the editor would hold it (missing art as blank placeholders, voices as plain
// tones), runs frames on its clock in real time, and turns the commands read on standard input
// into mouse, UI and focus events. The screen is 1920x1080 pixels, counted from the bottom left.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    /// <summary>
    /// Sixty frames a second: the idle loop waits (int)(1000 / 60) = 16 ms for input between
    /// frames, and the wait command steps the clock by this much per frame.
    /// </summary>
    const float frameTime = 1f / 60;
    /// <summary>
    /// The object of a press not yet followed by a release; move sends it pointer-exit events and
    /// Release clears it.
    /// </summary>
    static GameObject pressed;

    public static void Main(string[] args)
    {
        // An unknown scene name prints a message and ends the program before any input is read.
        if (!Load(args.Length > 0 ? args[0] : "mascot")) return;
        // Console.ReadLine blocks, so a background thread feeds lines into this queue while the
        // main thread keeps running frames; IsBackground lets the process end while that thread
        // still waits on input.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Each frame's delta is the real time since the clock was last restarted, which covers the
        // previous wait for input; with no input, frames come about every 16 ms plus their own run
        // time.
        var clock = Stopwatch.StartNew();
        // The loop ends on Application.Quit, or once input has ended and every queued line has
        // run, since IsCompleted needs both CompleteAdding and an empty queue.
        do
        {
            PlayerLoop.RunFrame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            if (commands.TryTake(out string command, (int)(frameTime * 1000)))
            {
                Command(command);
                // Restarted again so the time a command took, including the frames that wait runs
                // itself, is not counted a second time in the next frame's delta.
                clock.Restart();
            }
        }
        while (!Application.quitRequested && !commands.IsCompleted);
    }

    public static bool Load(string scene)
    {
        // Every static method, public or not, of every type in Character's assembly is checked;
        // those marked BeforeSceneLoad are invoked with no arguments, so one that takes parameters
        // would throw, and all of them run before any scene object exists.
        foreach (MethodInfo method in typeof(Character).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) method.Invoke(null, null);
        }
        // Set before the scene is built, as components added to active objects get Awake at once
        // and may read it.
        Application.version = "1.0.0";
        switch (scene)
        {
            case "mascot": Mascot(); return true;
            // The pipe scenes are a single object each, added with no fields set.
            case "pipe-server": new GameObject("PipeServer").AddComponent<PipeServer>(); return true;
            case "pipe-client": new GameObject("PipeClient").AddComponent<PipeClient>(); return true;
        }
        Console.WriteLine("no scene " + scene);
        return false;
    }

    public static void Command(string line)
    {
        // Runs of spaces count as one; an empty line leaves no words, so words[0] throws and the
        // catch prints cannot do.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only missing words, unparsable numbers and missing components are caught and reported;
        // any other exception leaves Command.
        try
        {
            // For these commands the second word names the target; when Find fails it has already
            // printed why, so the command is dropped quietly. Example: slide Volume 0.5 finds the
            // active object Volume and sets its Slider to 0.5.
            bool named = words[0] is "click" or "press" or "release" or "toggle" or "slide";
            GameObject target = named ? Find(words[1]) : null;
            if (named && target == null) return;
            switch (words[0])
            {
                case "move":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                    // pressed is not cleared here, so every later move outside its rectangle sends
                    // it another exit event until a release.
                    if (pressed && !Over(pressed)) Array.ForEach(pressed.GetComponents<IPointerExitHandler>(), h => h.OnPointerExit(new PointerEventData()));
                    break;
                case "down":
                case "up":
                    // down 0 sets the left button; GetMouseButtonDown sees it on the next frame,
                    // as Input compares with the state copied at the end of the last frame. An
                    // index past 2 throws and is reported.
                    Input.mouseButtons[int.Parse(words[1])] = words[0] == "down";
                    break;
                case "click":
                    // Down handlers, up handlers and onClick all run in this one call, with no
                    // frame between them.
                    Press(target);
                    Release(target);
                    break;
                case "press":
                    Press(target);
                    break;
                case "release":
                    Release(target);
                    break;
                case "toggle":
                    // Flips isOn; a target with no Toggle gives a NullReferenceException, reported
                    // as cannot do.
                    target.GetComponent<Toggle>().isOn ^= true;
                    break;
                case "slide":
                    target.GetComponent<Slider>().value = Number(words[2]);
                    break;
                case "focus":
                    // Only the word on gives focus; any other word sends focus lost.
                    PlayerLoop.SendFocus(words[1] == "on");
                    break;
                case "wait":
                    // Frames run back to back without real waiting, stepping the clock by
                    // frameTime until the seconds are used up: wait 0.5 runs about 30 frames, and
                    // zero or a negative number runs none.
                    for (float t = Number(words[1]); t > 0; t -= frameTime) PlayerLoop.RunFrame(frameTime);
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException or FormatException or NullReferenceException)
        {
            Console.WriteLine("cannot do: " + line);
        }
    }

    /// <summary>
    /// Invariant culture, so 0.5 parses the same whatever the machine's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    // An object on screen by its name, or by its parent's name and its own, as TimerWindow/Close.
    static GameObject Find(string path)
    {
        // Only the first and last parts are compared, so in A/B/C the object must be named C with
        // a parent named A. The first active match in creation order wins; an inactive prefab is
        // never found, only an active clone of it.
        string[] names = path.Split('/');
        GameObject found = PlayerLoop.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == names[^1] && (names.Length == 1 || o.transform.parent?.gameObject.name == names[0]));
        if (found == null) Console.WriteLine("no object " + path + " on screen");
        return found;
    }

    static bool Over(GameObject o)
    {
        // Walks up to the nearest RectTransform, the object's own or an ancestor's, since the UI
        // children made here have plain Transforms, so a button counts as under the pointer
        // anywhere in its window: for TimerWindow's (300, 100, 400, 200), pointer (350, 150) is
        // over it and (800, 150) is not. With no RectTransform up the chain the answer is false.
        Transform t = o.transform;
        while (t is not RectTransform && t.parent != null) t = t.parent;
        return t is RectTransform r && r.rect.Contains(Input.mousePosition);
    }

    static void Press(GameObject o)
    {
        // Recorded before the handlers run, so move can check it later; each handler gets a fresh,
        // empty PointerEventData.
        pressed = o;
        Array.ForEach(o.GetComponents<IPointerDownHandler>(), h => h.OnPointerDown(new PointerEventData()));
    }

    static void Release(GameObject o)
    {
        pressed = null;
        Array.ForEach(o.GetComponents<IPointerUpHandler>(), h => h.OnPointerUp(new PointerEventData()));
        // A Button target fires onClick on every release, wherever the pointer is; with no Button
        // the null check skips it.
        o.GetComponent<Button>()?.onClick.Invoke();
    }

    // Sets serialized fields by name, as the scene loader does.
    public static T Set<T>(T target, params (string field, object value)[] fields) where T : Object
    {
        // Looked up on the runtime type with public and non-public flags; a name the type lacks
        // gives null and a NullReferenceException, a private field of a base class is not found,
        // and a value of the wrong type makes SetValue throw.
        foreach (var (field, value) in fields) target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        return target;
    }

    static GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        var o = new GameObject(name);
        o.transform.SetParent(parent.transform);
        // Positions here ignore the parent, so the child ends up at this position as given.
        o.transform.position = position;
        return o;
    }

    static T UI<T>(GameObject parent, string name) where T : Component, new() => Child(parent, name).AddComponent<T>();

    /// <summary>
    /// The call is kept as a target and a method name; when Instantiate clones the hierarchy, a
    /// target inside it is swapped for its clone, so a cloned window's buttons call the clone's
    /// component.
    /// </summary>
    static void Button(GameObject parent, string name, Object target, string method) => UI<Button>(parent, name).onClick.persistentCalls.Add((target, method));

    // A prefab: inactive, so it takes no part in the frame loop, with its screen rectangle.
    static GameObject Prefab(string name, Rect rect)
    {
        // Being inactive also holds back Awake on components added to it, so Set can fill their
        // fields first; Instantiate activates the clone, which then wakes.
        var o = new GameObject(name);
        o.SetActive(false);
        // A Rect is x, y, width, height: Credit's (1150, 300, 400, 400) covers x 1150 to 1550 and
        // y 300 to 700.
        o.AddComponent<RectTransform>().rect = rect;
        return o;
    }

    static AudioClip[] Voices(params string[] names) => names.Select(name =>
    {
        // Each clip is 16000 mono samples at 8000 Hz, two seconds long; 0.3 radians a sample makes
        // a tone of about 8000 * 0.3 / 2π ≈ 382 Hz at a fifth of full scale.
        var clip = AudioClip.Create(name, 16000, 1, 8000, false);
        clip.SetData(Enumerable.Range(0, 16000).Select(i => 0.2f * MathF.Sin(i * 0.3f)).ToArray(), 0);
        return clip;
    }).ToArray();

    static AudioClip Voice(string name) => Voices(name)[0];

    static void Mascot()
    {
        // Tagged MainCamera so Camera.main finds it; the ShadowCamera made below is untagged and
        // does not compete.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 1, -3);
        var light = new GameObject("Directional Light");
        new GameObject("SystemManager").AddComponent<SystemManager>();

        var credit = Prefab("Credit", new Rect(1150, 300, 400, 400));
        Button(credit, "Close", credit.AddComponent<Credit>(), "OnCloseButton");

        var menu = Prefab("MainMenu", new Rect(1100, 200, 500, 700));
        var mainMenu = menu.AddComponent<MainMenu>();
        Set(mainMenu, ("scaleSlider", UI<Slider>(menu, "Scale")), ("volumeSlider", UI<Slider>(menu, "Volume")),
            ("idleVoiceToggle", UI<Toggle>(menu, "IdleVoice")), ("signalVoiceToggle", UI<Toggle>(menu, "SignalVoice")),
            ("mouseFollowToggle", UI<Toggle>(menu, "MouseFollow")), ("randomVideoToggle", UI<Toggle>(menu, "RandomVideo")),
            ("shadowToggle", UI<Toggle>(menu, "Shadow")), ("moveAnimationToggle", UI<Toggle>(menu, "MoveAnimation")),
            ("animationStateText", UI<TextMeshProUGUI>(menu, "StateText")), ("versionText", UI<TextMeshProUGUI>(menu, "VersionText")),
            ("newVersion", Child(menu, "NewVersion")), ("creditWidget", credit), ("animationStateName", new[] { "Standing", "Sitting" }));
        // Each name gives the method On + name + Button on MainMenu, so Timer calls OnTimerButton.
        foreach (string button in new[] { "Close", "Shutdown", "HomePage", "Twitter", "Credit", "StateChange", "Timer" }) Button(menu, button, mainMenu, "On" + button + "Button");

        var timer = Prefab("TimerWindow", new Rect(300, 100, 400, 200));
        Set(timer.AddComponent<TimerWindow>(), ("plusButton", UI<Button>(timer, "Plus")), ("minusButton", UI<Button>(timer, "Minus")),
            ("startButton", UI<Button>(timer, "Start")), ("stopButton", UI<Button>(timer, "Stop")), ("closeButton", UI<Button>(timer, "Close")),
            ("timerText", UI<TextMeshProUGUI>(timer, "TimerText")));

        var video = Prefab("RandomVideo", new Rect(1100, 500, 480, 300));
        var randomVideo = video.AddComponent<RandomVideo>();
        var videoAnimator = video.AddComponent<Animator>();
        // The state this animator plays when OnEnable reaches it.
        videoAnimator.defaultState = "Open";
        Set(randomVideo, ("thumbnailImage", UI<RawImage>(video, "Thumbnail")), ("animator", videoAnimator));
        Button(video, "Video", randomVideo, "OnVideoButton");
        Button(video, "Close", randomVideo, "OnCloseButton");

        // The character stands at the origin, about x 870 to 1050 and y 230 to 730 on screen.
        var body = new GameObject("Character") { tag = "Character" };
        // The box spans x -0.3 to 0.3, y 0 to 1.6 and z -0.2 to 0.2. With the camera at (0, 1,
        // -3), the screen centre (960, 540) casts a ray along +z that meets the front face at
        // distance 2.8.
        Set(body.AddComponent<BoxCollider>(), ("center", new Vector3(0, 0.8f, 0)), ("size", new Vector3(0.6f, 1.6f, 0.4f)));
        body.AddComponent<AudioSource>();
        var animator = body.AddComponent<Animator>();
        foreach (string state in new[] { "Stand", "Sit" })
        {
            // Twelve one-shot states, such as Stand_Idle1 or Sit_Reaction2, each two seconds,
            // after which the animator returns to the state before; any other state name loops.
            foreach (string motion in new[] { "Startup", "Shutdown", "Reaction1", "Reaction2", "Idle1", "Idle2" }) animator.oneShotLengths[state + "_" + motion] = 2;
        }
        var mesh = body.AddComponent<SkinnedMeshRenderer>();
        // GetBlendShapeIndex gives 0 to 3 in this order, and -1 for a name not listed.
        mesh.sharedMesh = new Mesh { name = "Body", blendShapeNames = new[] { "Mouth_A", "Blink", "Smile", "Surprised" } };

        // Checked so a second Load does not add it twice; after the six built-in entries it takes
        // index 6, so GetMask("Chara") is 1 << 6 = 64.
        if (!LayerMask.layers.Contains("Chara")) LayerMask.layers.Add("Chara");
        var plane = Child(body, "ShadowPlane");
        plane.AddComponent<MeshRenderer>();
        Set(plane.AddComponent<ShadowProjector>(), ("targetCharacter", body.transform), ("shadowCamera", new GameObject("ShadowCamera").AddComponent<Camera>()),
            ("shadowMaterial", new Material { name = "Shadow" }), ("shadowColor", new Color(0.1f, 0.1f, 0.2f)));

        // The 24 signal clips are named chime_00 to chime_23 by the D2 format. Several ranges wrap
        // around: hours 22 to 1, months 12 to 2, and 30 December to 2 January; the christmas entry
        // sets only its start, leaving EndMonth and EndDay at their defaults.
        Set(body.AddComponent<Character>(),
            ("cameraTarget", Child(body, "CameraTarget", new Vector3(0, 1, 0)).transform), ("cameraTransform", camera),
            ("directionalLight", light.transform), ("shadowPlane", plane.transform), ("neckTransform", Child(body, "Neck", new Vector3(0, 1.4f, 0)).transform),
            ("mainMenuPrefab", menu), ("randomVideoPrefab", video), ("timerWidgetPrefab", timer), ("animator", animator), ("skinnedMesh", mesh),
            ("reactionAnimationNames", new[] { "Reaction1", "Reaction2" }), ("idleAnimationNames", new[] { "Idle1", "Idle2" }),
            ("startupAnimationName", "Startup"), ("shutdownAnimationName", "Shutdown"), ("dragAnimationName", "Drag"),
            ("signalVoiceClips", Voices(Enumerable.Range(0, 24).Select(h => $"chime_{h:D2}").ToArray())),
            ("randomVoices", Voices("random_1", "random_2")),
            ("voiceDayOfWeeks", new[] { new Character.VoiceDayOfWeek { clip = Voice("monday"), daysOfWeek = DayOfWeek.Monday }, new Character.VoiceDayOfWeek { clip = Voice("friday"), daysOfWeek = DayOfWeek.Friday } }),
            ("voiceHours", new[] { new Character.VoiceHour { clip = Voice("morning"), startHour = 5, endHour = 10 }, new Character.VoiceHour { clip = Voice("late_night"), startHour = 22, endHour = 1 } }),
            ("voiceDays", new[] { new Character.VoiceDay { clip = Voice("first_of_month"), Day = 1 } }),
            ("voiceMonths", new[] { new Character.VoiceMonth { clip = Voice("winter"), StartMonth = 12, EndMonth = 2 } }),
            ("voiceDates", new[] { new Character.VoiceDate { clip = Voice("new_year"), StartMonth = 12, StartDay = 30, EndMonth = 1, EndDay = 2 }, new Character.VoiceDate { clip = Voice("christmas"), StartMonth = 12, StartDay = 25 } }),
            ("voiceBirthdays", new[] { new Character.VoiceBirthday { clip = Voice("birthday"), Month = 4, Day = 1 } }),
            ("shutdownVoices", Voices("shutdown")), ("startUpVoices", Voices("startup_1", "startup_2")),
            ("videoVoices", Voices("video")), ("timerVoices", Voices("timer")),
            ("talkBlendShapeName", "Mouth_A"), ("blinkBlendShapeName", "Blink"), ("facialBlendShapeName", new[] { "Smile", "Surprised" }),
            ("mouseOverCursorTexture", new Texture2D(32, 32) { name = "HandCursor" }));
    }
}
