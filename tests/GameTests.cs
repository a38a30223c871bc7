/*
 * Plays the game through Play.Run commands and checks what the scenes hold afterwards, through
 * GameObject.Find, FindObjectsOfType and the captured console. Engine, input and scene state are
 * static and shared, so parallel runs are switched off, and each test instance reloads the menu in
 * its constructor. Sounds are checked through the "sound:" lines that AudioSource.Play writes,
 * read and cleared by Heard. A frame lasts 0.02 s, so "wait 1" is 50 frames.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs of ../shared/JOBS.md, played through the scenes of examples/Play and its commands.</summary>
public class GameTests
{
    readonly StringWriter console = new StringWriter();

    public GameTests()
    {
        // The engine's object list outlives each test instance, so every Game_Manager still live
        // from the previous test gets UnsubrscribeEvents before the menu replaces it.
        foreach (var game in Object.FindObjectsOfType<Game_Manager>()) game.UnsubrscribeEvents();
        Console.SetOut(console);
        Play.Start();
    }

    static void Run(params string[] commands)
    {
        // A rejected command fails the test with the command as its message; Play.Run alone would
        // only return false.
        foreach (var command in commands) Assert.True(Play.Run(command), command);
    }

    /// <summary>
    /// Each press holds Space for one frame and releases it, so every repeat is a new key-down:
    /// Press(10) gives ten presses in ten frames.
    /// </summary>
    static void Press(int times) => Run(Enumerable.Repeat("press Space", times).ToArray());

    /// <summary>Loads the level and plays its introduction; its first egg is there.</summary>
    static void Enter(string scene)
    {
        // The level is built at the end of the first frame of "wait 3". The whole sequence is 150
        // + 1 + 300 + 1 + 55 = 507 frames.
        SceneManager.LoadScene(scene);
        Run("wait 3", "press Space", "wait 6", "press Space", "wait 1.1");
    }

    /// <summary>Two eggs delivered in the main level bring the first attack.</summary>
    static void Attack()
    {
        Enter("MainGameplay");
        Run("egg drop", "wait 3", "egg drop", "wait 1.5");
        Assert.True(Hacking);
    }

    string Heard()
    {
        // Reading and clearing together means each check sees only what was printed since the
        // previous call.
        var said = console.ToString();
        console.GetStringBuilder().Clear();
        return said;
    }

    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Null when no live object has that name, including while it or a parent is inactive.
    /// </summary>
    static string Text(string name) => GameObject.Find(name)?.GetComponent<Text>().text;
    static bool Hacking => GameObject.Find("HackerWarning") != null;
    static Oeuf_Behaviour[] Eggs => Object.FindObjectsOfType<Oeuf_Behaviour>();
    static Engrenage_Controller[] Gears => Object.FindObjectsOfType<Engrenage_Controller>();
    /// <summary>
    /// Only clones count: the Liane prefab lies outside the scene, and Instantiate adds "(Clone)"
    /// to the name.
    /// </summary>
    static GameObject[] Lianes => Object.FindObjectsOfType<MeshRenderer>().Select(r => r.gameObject).Where(g => g.name == "Liane(Clone)").ToArray();
    static AudioSource[] Music => GameObject.Find("SoundManager").GetComponents<AudioSource>();
    static Kino.AnalogGlitch Glitch => Camera.main.GetComponent<Kino.AnalogGlitch>();
    static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    [Fact]
    public void MenuKeyLoadsTheTutorial()
    {
        Run("wait 1");
        Assert.Equal("Menu", Scene);
        Run("press Space");
        Assert.Equal("Tutoriel", Scene);
    }

    [Fact]
    public void IntroductionTypesLetterByLetterAndWaitsForAKey()
    {
        SceneManager.LoadScene("Tutoriel");
        const string message = "Hello number 6.\nWelcome and congratulations on your promotion.";
        // Each step runs one more frame and checks that the shown text is still a prefix of the
        // message. "wait 0.04" first builds the scene and then runs one ordinary frame.
        for (Run("wait 0.04"); Text("Introduction").Length < message.Length; Run("wait 0.02"))
        {
            var shown = Text("Introduction");
            Assert.StartsWith(shown, message);
            // With 31 of the 62 characters shown, 31 * 100 / 62 gives "initialisation 50%".
            Assert.Equal("initialisation " + shown.Length * 100f / message.Length + "%", Text("Header"));
        }
        Run("wait 2");
        Assert.Equal("PRESS SPACE TO CONTINUE", Text("Header"));
        Run("press Space", "wait 6");
        Assert.StartsWith("You will be in charge", Text("Introduction"));
        Assert.Equal("PRESS SPACE TO CONTINUE", Text("Header"));
        Run("press Space", "wait 1.1");
        Assert.Null(GameObject.Find("Introduction_CANVAS"));
        Assert.False(Hacking);
        Assert.Equal("Eggs 0/5", Text("nbEgg"));
        Assert.Equal("1:29", Text("Time"));
    }

    [Fact]
    public void EggsSpawnWithASoundAsCameraTargetsUpToTheTutorialCap()
    {
        Enter("Tutoriel");
        var egg = Assert.Single(Eggs);
        Assert.Equal(GameObject.Find("SpawnEggs").transform.position, egg.transform.position);
        Assert.Contains(egg.transform, Camera.main.GetComponent<Camera_Controller>().targets);
        Assert.Contains("sound: clip 4", Heard());
        Run("wait 3");
        Assert.Equal(2, Eggs.Length);
        Run("wait 20");
        Assert.Equal(5, Eggs.Length);
    }

    [Fact]
    public void MainLevelSpawnsFasterDownToOneSecondAndCapsTenAboveItsCount()
    {
        Enter("MainGameplay");
        Run("wait 45");
        var before = Eggs.Length;
        Run("wait 10");
        // Ten seconds are 500 frames; the range 9 to 11 allows for where the one-second spawns
        // fall among them.
        Assert.InRange(Eggs.Length - before, 9, 11);
        Run("wait 40");
        // The main level's 50 eggs plus ten.
        Assert.Equal(60, Eggs.Length);
    }

    [Fact]
    public void DeliveredEggCountsAndLeaves()
    {
        Enter("Tutoriel");
        var egg = Eggs[0].transform;
        Heard();
        Run("egg drop");
        Assert.Equal("Eggs 1/5", Text("nbEgg"));
        // The delivered egg is gone within the single frame of the "egg drop" command.
        Assert.Empty(Eggs);
        Assert.DoesNotContain(egg, Camera.main.GetComponent<Camera_Controller>().targets);
        Assert.Contains("sound: clip 2", Heard());
    }

    [Fact]
    public void LostEggLeavesAndFreesAPlaceUnderTheCap()
    {
        Enter("Tutoriel");
        // 18 seconds fill the tutorial's cap of five eggs.
        Run("wait 15", "wait 3");
        Assert.Equal(5, Eggs.Length);
        var egg = Eggs[0].transform;
        Run("egg ground");
        Assert.Equal(4, Eggs.Length);
        Assert.DoesNotContain(egg, Camera.main.GetComponent<Camera_Controller>().targets);
        Assert.Equal("Eggs 0/5", Text("nbEgg"));
        Run("wait 3");
        Assert.Equal(5, Eggs.Length);
    }

    [Fact]
    public void CleanedEggTurnsWhiteAndSoundsCleanOnDelivery()
    {
        Enter("Tutoriel");
        var egg = Eggs[0];
        Heard();
        Run("egg clean");
        Assert.Equal(Color.white, egg.GetComponentInChildren<Light>().color);
        Assert.Equal(egg.states[1], Assert.Single(egg.GetComponent<MeshRenderer>().materials));
        Assert.Contains("sound: clip 3", Heard());
        Run("egg drop");
        var heard = Heard();
        Assert.Contains("sound: clip 0", heard);
        // A cleaned egg on delivery plays clip 0 instead of the clip 2 of a plain delivery.
        Assert.DoesNotContain("sound: clip 2", heard);
    }

    [Fact]
    public void FiveDeliveredEggsWinTheTutorial()
    {
        Enter("Tutoriel");
        for (int i = 0; i < 5; i++) Run("egg drop", "wait 3");
        Run("wait 3");
        Assert.Equal("MainGameplay", Scene);
    }

    [Fact]
    public void CountdownShowsMinutesAndSecondsThenEndsOneTickAfterZero()
    {
        Enter("Tutoriel");
        Assert.Equal("1:29", Text("Time"));
        Run("wait 1");
        Assert.Equal("1:28", Text("Time"));
        // 80 seconds after "1:29" leave 9, shown as "0:09". After 9 more, "0:00" shows while the
        // scene stays, and only the following second ends the game.
        Run("wait 79");
        Assert.Equal("0:09", Text("Time"));
        Run("wait 9");
        Assert.Equal("0:00", Text("Time"));
        Assert.Equal("Tutoriel", Scene);
        Run("wait 1");
        Assert.Equal("EndGame", Scene);
    }

    [Fact]
    public void AttackAfterTwoEggsTakesAGearAboutEveryTenSeconds()
    {
        Enter("MainGameplay");
        Run("egg drop", "wait 6");
        Assert.False(Hacking);
        Run("egg drop", "wait 1.5");
        Assert.True(Hacking);
        Assert.StartsWith("< ! > HACKING IN PROGRESS", Text("HeaderHacking"));
        // The music source is silenced and the hacking source set to full, the reverse of Level's
        // 1 and 0.
        Assert.Equal((0f, 1f), (Music[1].volume, Music[2].volume));
        Assert.NotEqual(0, Glitch.colorDrift + Glitch.scanLineJitter);
        Run("wait 8");
        // The first gear is taken between 8 and 11 seconds into the attack.
        Assert.Empty(Lianes);
        Run("wait 3");
        var gear = Gears[0];
        Assert.Equal(Color.red, gear.feedBackActif_light.color);
        Assert.Equal(gear.states[0], Assert.Single(gear.feedBackActif_material.materials));
        Assert.Equal(gear.transform.position, Assert.Single(Lianes).transform.position);
        var turn = Play.Turn(gear.transform);
        Run("press RightArrow 1");
        Assert.Equal(turn, Play.Turn(gear.transform));
        var line = GameObject.Find("HackerLine").GetComponent<LineRenderer>();
        Assert.Equal(3, line.positionCount);
        // The line starts at (0, 20, 0) and passes through the taken gear, "Gear manual"; its
        // third point closes on Gears[1] during the next second.
        Assert.Equal(new Vector3(0, 20, 0), line.GetPosition(0));
        Assert.Equal(gear.transform.position, line.GetPosition(1));
        var left = Distance(line.GetPosition(2), Gears[1].transform.position);
        Run("wait 1");
        Assert.True(Distance(line.GetPosition(2), Gears[1].transform.position) < left);
    }

    [Fact]
    public void TwentySpacePressesCounterTheAttack()
    {
        Attack();
        Run("wait 11");
        Assert.Single(Lianes);
        var gauge = GameObject.Find("DefenceGauge").GetComponent<Image>();
        Press(10);
        Run("wait 0.2");
        // Ten presses fill half the gauge and twenty fill it, so each press adds 0.05.
        Assert.Equal(0.5f, gauge.fillAmount);
        Press(10);
        Run("wait 0.2");
        Assert.Equal("Hacker Attack has been countered\nReboot System", Text("HeaderHacking"));
        Assert.Equal(1, gauge.fillAmount);
        Run("wait 3.5");
        Assert.False(Hacking);
        Assert.All(Gears, g => Assert.Equal(Color.green, g.feedBackActif_light.color));
        Assert.Equal(Gears[0].states[1], Gears[0].feedBackActif_material.materials[0]);
        Assert.Empty(Lianes);
        Assert.Equal((0f, 0f), (Glitch.colorDrift, Glitch.scanLineJitter));
        Assert.Equal((1f, 0f), (Music[1].volume, Music[2].volume));
    }

    [Fact]
    public void NextAttackWaitsForMoreEggsStartsAfreshAndNeedsFifteenMorePresses()
    {
        Attack();
        Run("wait 7");
        Press(20);
        Run("wait 4");
        Assert.False(Hacking);
        for (int i = 0; i < 4; i++) Run("egg drop", "wait 1.1");
        Assert.False(Hacking);
        Run("egg drop", "wait 1.5");
        Assert.True(Hacking);
        Run("wait 8");
        Assert.Empty(Lianes);
        // The second attack needs 35 presses, 15 more than the first: 34 leave it running, and the
        // 35th counters it.
        Press(34);
        Run("wait 0.2");
        Assert.StartsWith("< ! > HACKING IN PROGRESS", Text("HeaderHacking"));
        Press(1);
        Run("wait 0.2");
        Assert.StartsWith("Hacker Attack has been countered", Text("HeaderHacking"));
    }

    [Fact]
    public void HackerWinsWithEveryGearThenAKeyReplaysFromTheMenu()
    {
        Attack();
        Run("wait 46");
        Assert.Equal("DEFAITE : Victoire du Hacker", Text("HeaderHacking"));
        Assert.All(Gears, g => Assert.Equal(Color.red, g.feedBackActif_light.color));
        // The last liane is half as wide; it belongs to "Gear small", the only gear with isGrand
        // false.
        Assert.Equal(new[] { 1f, 1f, 1f, 0.5f }, Lianes.Select(l => l.transform.localScale.x));
        Run("wait 5");
        Assert.Equal("Hackers will bring peace and humanity to this world.\nYou have saved this world's humanity.", Text("Introduction"));
        Assert.Equal("Press Space to Replay", Text("Header"));
        // After 130 more seconds the scene has not changed, so the end waits for a key rather than
        // for time.
        Run("wait 130");
        Assert.Equal("MainGameplay", Scene);
        Run("press Space");
        Assert.Equal("Menu", Scene);
        Run("press Space", "wait 3", "press Space", "wait 6", "press Space", "wait 1.1");
        Assert.Single(Eggs);
    }

    [Fact]
    public void GearsTurnByModeLogBadModesAndStopWhenHacked()
    {
        SceneManager.LoadScene("Tutoriel");
        Run("wait 0.1");
        var turns = Gears.Select(g => Play.Turn(g.transform)).ToArray();
        Run("press RightArrow 1");
        var turned = Gears.Select((g, i) => Play.Turn(g.transform) - turns[i]).ToArray();
        // One second of RightArrow turns the manual gear and both gears in mode 1 by +45°, and the
        // gear in mode -1 by -45°. Turn's float result is rounded before comparing.
        Assert.Equal(new[] { 45f, 45f, -45f, 45f }, turned.Select(t => MathF.Round(t)));
        Run("press LeftArrow 1");
        Assert.Equal(turns[0], Play.Turn(Gears[0].transform), 2);
        Assert.All(Gears, g => Assert.Equal(Color.green, g.feedBackActif_light.color));
        Assert.Equal(Gears[0].states[1], Gears[0].feedBackActif_material.materials[0]);
        Assert.Equal(Gears[1].states[2], Gears[1].feedBackActif_material.materials[0]);
        // Mode 2 is not a valid mode, so that gear stays still and logs an error naming itself. A
        // hacked gear stays still too.
        Gears[1].isAutomatique = 2;
        Gears[2].isHacked = true;
        turns = Gears.Select(g => Play.Turn(g.transform)).ToArray();
        Heard();
        Run("wait 0.5");
        Assert.Equal(turns[1], Play.Turn(Gears[1].transform));
        Assert.Equal(turns[2], Play.Turn(Gears[2].transform));
        Assert.Contains("error: La valeur attribuee a isAutomatique n'est pas valide. GameObject : Gear auto 1", Heard());
    }

    [Fact]
    public void CameraStartsOnTheCentreAndFollowsEveryTarget()
    {
        SceneManager.LoadScene("Tutoriel");
        Run("wait 0.04");
        // The start is the mean of six points: the y values 6, 3, 0, -2, -5 and 10 average 2, and
        // the z values -2, 1, -1, 1, 0 and 0 average -1/6. Only y and z are compared.
        var start = Gears.Select(g => g.transform.position).Append(GameObject.Find("DropEggs").transform.position)
            .Append(GameObject.Find("SpawnEggs").transform.position).Aggregate((a, b) => a + b) / 6;
        var camera = Camera.main.transform;
        Assert.Equal((start.y, start.z), (camera.position.y, camera.position.z));
        Enter("Tutoriel");
        Run("wait 10");
        var targets = Camera.main.GetComponent<Camera_Controller>().targets;
        Assert.Contains(Eggs[0].transform, targets);
        var centre = targets.Select(t => t.position).Aggregate((a, b) => a + b) / targets.Count;
        // The camera should stand at the targets' centre moved along x by 15 plus the first
        // target's distance from that centre, and look back at the centre, within 0.01.
        var stand = new Vector3(15 + Distance(targets[0].position, centre), centre.y, centre.z);
        Assert.True(Distance(stand, Camera.main.transform.position) < 0.01f);
        Assert.True(Distance(Camera.main.transform.forward, (centre - stand).normalized) < 0.01f);
    }

    [Fact]
    public void SoundPlaysOnANewPlayerThatIsGoneAfterThreeSeconds()
    {
        SceneManager.LoadScene("Tutoriel");
        Run("wait 0.1");
        GameObject.Find("FX_Manager").GetComponent<FX_Manager>().PlaySound(6);
        Assert.Contains("sound: clip 6", Heard());
        Assert.Equal("clip 6", GameObject.Find("FX Player(Clone)").GetComponent<AudioSource>().clip.name);
        // 2.9 s is 145 frames and the player is still there; at 150 frames it is gone. Those 150
        // frames of 0.02f add up to just under 3 s, which Engine's Slack lets count as reaching a
        // three-second timer.
        Run("wait 2.9");
        Assert.NotNull(GameObject.Find("FX Player(Clone)"));
        Run("wait 0.1");
        Assert.Null(GameObject.Find("FX Player(Clone)"));
    }

    [Fact]
    public void BlackAndWhiteEffectCopiesAtZeroAndBlendsOtherwise()
    {
        SceneManager.LoadScene("Tutoriel");
        Run("wait 0.1");
        // The added effect is woken and started at the beginning of the next frame, before Render,
        // so one frame is enough.
        var effect = Camera.main.gameObject.AddComponent<BWEffect>();
        // With a target texture the last image effect draws into it, so the material of its last
        // blit can be read there.
        var frame = Camera.main.targetTexture = new RenderTexture();
        effect.intensity = 0.5f;
        Run("wait 0.02");
        // Shader.Find succeeds only when a .shader file next to the test build declares
        // "Hidden/BWDiffuse".
        Assert.Equal("Hidden/BWDiffuse", frame.material.shader.name);
        Assert.Equal(0.5f, frame.material.GetFloat("_bwBlend"));
        effect.intensity = 0;
        Run("wait 0.02");
        // At intensity 0 the blit goes without a material, as a plain copy.
        Assert.Null(frame.material);
    }

    [Fact]
    public void CrtEffectSendsEveryFrameThroughItsMaterial()
    {
        SceneManager.LoadScene("Tutoriel");
        Run("wait 0.1");
        var material = new Material(null);
        Camera.main.gameObject.AddComponent<CRTEffect>().material = material;
        var frame = Camera.main.targetTexture = new RenderTexture();
        Run("wait 0.02");
        Assert.Same(material, frame.material);
    }
}
