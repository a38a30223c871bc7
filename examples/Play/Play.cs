// The start: it does the engine's part and no more. It builds the scenes in code, as the scenes that are
// not in the repository would hold them (placeholder materials and clips), and plays them on the engine
// stand-in from commands typed on standard input, a frame being 0.02 s.
using System;
using System.Collections.Generic;
using System.Linq;
using Kino;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Scenes are registered once in the static constructor, which C# runs before any member of Play is
/// first used. Each accepted command then runs whole frames through Engine.Frame and prints the
/// state with Show.
/// </summary>
public static class Play
{
    /// <summary>
    /// Fifty frames per second, so "wait 1" runs 50 frames and "wait 1.1" runs 55.
    /// </summary>
    const float FrameLength = 0.02f;
    const string Help = "commands: press KEY [SECONDS] | wait SECONDS | egg drop | egg ground | egg clean";
    /// <summary>
    /// Maps the word after "egg" to the name of the object that the oldest egg is made to touch.
    /// Hit treats "Ground" as a collision and the other two as trigger entries.
    /// </summary>
    static readonly Dictionary<string, string> EggHits = new Dictionary<string, string>
    {
        ["drop"] = "DropEggs", ["ground"] = "Ground", ["clean"] = "Cleaner",
    };

    /// <summary>
    /// Scenes are added in this order, so LoadSceneAsync by index sees Menu as 0, Tutoriel 1,
    /// MainGameplay 2 and EndGame 3. EndGame builds nothing and has no camera, so Show prints
    /// little more than its name.
    /// </summary>
    static Play()
    {
        SceneManager.AddScene("Menu", () => new GameObject("Menu").AddComponent<Menu_Manager>());
        // The tutorial gets 5 eggs and 90 seconds; the main level gets 50 and 180.
        SceneManager.AddScene("Tutoriel", () => Level(5, 90));
        SceneManager.AddScene("MainGameplay", () => Level(50, 180));
        SceneManager.AddScene("EndGame", () => { });
    }

    public static void Main()
    {
        Start();
        Console.WriteLine(Help);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (!Run(line)) Console.WriteLine(Help);
        }
    }

    public static void Start()
    {
        // LoadScene only chooses the next scene, and SceneManager.Load builds it at the end of a
        // frame. One frame must therefore run before Show can find the menu's objects.
        SceneManager.LoadScene("Menu");
        Engine.Frame(FrameLength);
        Show();
    }

    /// <summary>
    /// Returns false, with no frame run and nothing printed, when the first word is unknown, an
    /// argument is missing, or a number or key name does not parse.
    /// </summary>
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float seconds = 0;
        switch (words.FirstOrDefault())
        {
            // With two words the second test short-circuits and seconds stays 0. So "press Space"
            // holds the key for one frame, because Frames(0) runs Math.Max(1, 0) = 1, while "press
            // RightArrow 1" holds it for 50 frames.
            case "press" when words.Length > 1 && Enum.TryParse(words[1], out KeyCode key)
                              && (words.Length == 2 || float.TryParse(words[2], out seconds)):
                Input.SetKey(key, true);
                Frames(seconds);
                Input.SetKey(key, false);
                break;
            case "wait" when words.Length > 1 && float.TryParse(words[1], out seconds):
                Frames(seconds);
                break;
            case "egg" when words.Length > 1 && EggHits.TryGetValue(words[1], out var hit):
                // The hit runs as the frame's physics callback, after Awake and Start and before
                // Update.
                Engine.Frame(FrameLength, () => Hit(hit));
                break;
            default:
                return false;
        }
        Show();
        return true;
    }

    static void Frames(float seconds)
    {
        // Rounds to the nearest frame count and runs at least one: 0.01 / 0.02 gives 0.5, which
        // Math.Round rounds to even as 0, so Max makes it 1.
        for (int i = Math.Max(1, (int)Math.Round(seconds / FrameLength)); i > 0; i--) Engine.Frame(FrameLength);
    }

    /// <summary>The physics' part: the oldest egg of the scene meets the object.</summary>
    static void Hit(string name)
    {
        // FindObjectsOfType lists live objects in creation order, so the first egg found is the
        // earliest one still in the scene.
        var egg = Object.FindObjectsOfType<Oeuf_Behaviour>().FirstOrDefault();
        var other = GameObject.Find(name);
        // A missing target prints the same message as a missing egg. Ground gets OnCollisionEnter
        // with a Collision naming it, and the others get OnTriggerEnter with their Collider.
        if (egg == null || other == null) Console.WriteLine("no egg");
        else if (name == "Ground") egg.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = other });
        else egg.gameObject.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
    }

    static void Show()
    {
        Console.WriteLine($"[{SceneManager.GetActiveScene().name}]");
        foreach (var text in Object.FindObjectsOfType<Text>()) Console.WriteLine($"  {text.gameObject.name}: {text.text.Replace("\n", " / ")}");
        foreach (var image in Object.FindObjectsOfType<Image>()) Console.WriteLine($"  {image.gameObject.name}: {image.fillAmount:P0}");
        foreach (var gear in Object.FindObjectsOfType<Engrenage_Controller>())
        {
            Console.WriteLine($"  {gear.gameObject.name}: turn {Turn(gear.transform):F1}, light {gear.feedBackActif_light?.color}");
        }
        var camera = Camera.main;
        if (camera == null) return;
        // Level gives SoundManager three sources. Index 1 is printed as the music and index 2 as
        // the hacking sound, which Level starts at volume 0.
        var music = GameObject.Find("SoundManager").GetComponents<AudioSource>();
        var glitch = camera.GetComponent<AnalogGlitch>();
        Console.WriteLine($"  camera {camera.transform.position}, music {music[1].volume} hacking {music[2].volume}, glitch {glitch.colorDrift:F2} {glitch.scanLineJitter:F2}");
    }

    /// <summary>Degrees turned about the z axis from the start, between -180 and 180.</summary>
    public static float Turn(Transform gear)
    {
        // The local x axis is rotated into the world and its angle in the xy plane is read: a 90°
        // turn about z takes (1, 0, 0) to (0, 1, 0), and Atan2(1, 0) gives 90.
        var right = gear.rotation * new Vector3(1, 0, 0);
        return MathF.Atan2(right.y, right.x) * 180 / MathF.PI;
    }

    /// <summary>
    /// Coordinates come in the order y, z, x, so Make("Main Camera", null, 0, 0, 20) stands at (20,
    /// 0, 0). Setting the parent after the position changes nothing, since here a parent does not
    /// move its children.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float y = 0, float z = 0, float x = 0)
    {
        var obj = new GameObject(name);
        obj.transform.position = new Vector3(x, y, z);
        obj.transform.SetParent(parent);
        return obj;
    }

    /// <summary>
    /// With scene null the object belongs to no scene, so Engine never wakes or updates it and Find
    /// cannot see it. A clone made by Instantiate is a new GameObject and so takes the active
    /// scene.
    /// </summary>
    static GameObject Prefab(string name) => new GameObject(name) { scene = null };

    static Material[] Materials(string name, int count) =>
        Enumerable.Range(0, count).Select(i => new Material(null) { name = name + " " + i }).ToArray();

    static Text Label(string name, Transform parent) => Make(name, parent).AddComponent<Text>();

    /// <summary>Tutoriel and MainGameplay: the camera, the managers, the canvases and the gears.</summary>
    static void Level(int eggs, int seconds)
    {
        // The tests recognise sounds by these names in the console lines.
        var clips = Enumerable.Range(0, 9).Select(i => new AudioClip { name = "clip " + i }).ToArray();
        var player = Prefab("FX Player");
        player.AddComponent<AudioSource>();
        void Sounds(GameObject obj)
        {
            var fx = obj.AddComponent<FX_Manager>();
            fx.prefab_FX_Player = player;
            fx.clips = clips;
        }
        var egg = Prefab("Oeuf");
        egg.AddComponent<Oeuf_Behaviour>().states = Materials("egg", 2);
        egg.AddComponent<MeshRenderer>();
        Make("Light", egg.transform).AddComponent<Light>();
        Sounds(egg);

        var camera = Make("Main Camera", null, 0, 0, 20);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var cameraControl = camera.AddComponent<Camera_Controller>();
        cameraControl.targets = new List<Transform>();
        cameraControl.speed = 5;
        cameraControl.speedRotation = 90;
        cameraControl.distanceCameraInitiale = 15;
        camera.AddComponent<AnalogGlitch>();

        // HeaderHacking and DefenceGauge sit under HackerWarning, so while HackerWarning is
        // inactive Find sees none of the three.
        var canvas = Make("Main_CANVAS").transform;
        var warning = Make("HackerWarning", canvas).transform;
        var intro = Make("Introduction_CANVAS");
        var manager = Make("GameManager");
        var game = manager.AddComponent<Game_Manager>();
        game.prefab_lianes = Prefab("Liane");
        game.prefab_lianes.AddComponent<MeshRenderer>();
        game.eggPrefab = egg;
        game.levelEggCount = eggs;
        game.levelCountDown = seconds;
        game.spawnFrequency = 3;
        game.headerHacking = Label("HeaderHacking", warning);
        game.defenceFeedBack = Make("DefenceGauge", warning).AddComponent<Image>();
        // The egg counter is not handed to the manager; it is reached only by its name.
        Label("nbEgg", canvas);
        game.time = Label("Time", canvas);
        game.header = Label("Header", canvas);
        game.canvasIntroduction = intro;
        game.introduction = Label("Introduction", intro.transform);
        Sounds(Make("FX_Manager", manager.transform));
        Make("GearLine", manager.transform).AddComponent<LineRenderer>();
        Make("HackerLine", manager.transform).AddComponent<LineRenderer>();
        var soundManager = Make("SoundManager");
        for (int i = 0; i < 3; i++) soundManager.AddComponent<AudioSource>().volume = i == 2 ? 0 : 1;

        // Each tuple is name, isAutomatique, isGrand, y and z. Creation order is the order in
        // which FindObjectsOfType later returns the gears.
        var gears = new[] { ("Gear manual", 0, true, 6f, -2f), ("Gear auto 1", 1, true, 3f, 1f), ("Gear auto -1", -1, true, 0f, -1f), ("Gear small", 1, false, -2f, 1f) };
        foreach (var (name, mode, big, y, z) in gears)
        {
            var gear = Make(name, null, y, z);
            var control = gear.AddComponent<Engrenage_Controller>();
            control.angle = 45;
            control.isAutomatique = mode;
            control.isGrand = big;
            control.states = Materials(name, 3);
            Make("Light", gear.transform).AddComponent<Light>();
            var mesh = Make("Mesh", gear.transform);
            mesh.AddComponent<CapsuleCollider>();
            mesh.AddComponent<MeshRenderer>();
        }
        game.spawnEgg = cameraControl.spawnEgg = Make("SpawnEggs", null, 10).transform;
        foreach (var (name, y, z) in new[] { ("DropEggs", -5f, 0f), ("Ground", -8f, 0f), ("Cleaner", 4.5f, 2f) })
        {
            var place = Make(name, null, y, z);
            // Each place is tagged with its own name; Hit finds it by that name and passes its
            // CapsuleCollider.
            place.tag = name;
            place.AddComponent<CapsuleCollider>();
        }
    }
}
