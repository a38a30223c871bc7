/*
 * Runs one level of an egg-feeding game. It plays a typed intro, spawns eggs on a timer until
 * enough are validated, and counts down a clock. Outside the tutorial it also launches hacker
 * attacks, which the player fends off by pressing Space. Start wires the static egg events and
 * picks the tutorial or main intro coroutine by scene name; each intro then starts a spawn loop,
 * which draws the gear line and starts the repeating timer. SetLine must run before any attack,
 * since it fills the gear array that HackerAttack walks. Every path that loads another scene first
 * unsubscribes from the static egg events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game_Manager : MonoBehaviour
{
    /// <summary>
    /// Vine objects spawned on each gear as it falls during an attack; ResetHackerAttack destroys
    /// them when an attack is countered.
    /// </summary>
    [HideInInspector, SerializeField]
    public List<GameObject> lianes;

    [SerializeField]
    public GameObject prefab_lianes;

    public Image defenceFeedBack;
    private int defenceEnCours; // Permet de suivre le nb de défences qu'a executé le joueur
    public GameObject hackerWaring;


    public GameObject eggPrefab;
    public Transform spawnEgg;

    /// <summary>
    /// Seconds between spawn attempts; in the main gameplay loop it shrinks by 0.1 per spawned egg
    /// and stops at 1.
    /// </summary>
    [SerializeField]
    public float spawnFrequency;

    /// <summary>
    /// Filled by SetLine in FindObjectsOfType order, which sets both the drawn line's point order
    /// and the order in which gears get hacked.
    /// </summary>
    private Engrenage_Controller[] engrenages;
    private Kino.AnalogGlitch glitchEffect;

    public int levelEggCount;
    public int levelEggSuccess;
    public Text nbEggs;

    /// <summary>
    /// Seconds left, decremented once per DisplayRemainingTime call before display, so 180 first
    /// shows 2:59.
    /// </summary>
    public int levelCountDown;
    public Text time;

    public Text introduction;
    public Text header;
    public Text headerHacking;

    /// <summary>
    /// Shared flag set by TypeText; intro coroutines wait on it going false, so only one message
    /// should be typing at a time.
    /// </summary>
    private bool textIsWriting;

    public GameObject canvasIntroduction;

    private Camera_Controller camControl;

    private LineRenderer line;

    public Hacker hacker;
    public bool isHackInProgress = false;


    private IEnumerator typer;

    /// <summary>
    /// Space presses needed to counter the next attack; grows by 15 after each launch, giving 20,
    /// 35, 50 and so on.
    /// </summary>
    [SerializeField]
    private int difficulteeHack = 20;

    private FX_Manager fxManager;

    private GameObject soundManager;
    private AudioSource[] soundSources;



    /// <summary>
    /// Egg-success threshold that must be passed before the next attack; starts at 1, so the first
    /// attack comes once two eggs are validated.
    /// </summary>
    private int lastAttack = 1;

    /// <summary>
    /// Space presses are counted every frame, even outside attacks; HackerAttack zeroes the count
    /// when an attack begins.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            defenceEnCours++;
            Debug.Log("defence en cours " + defenceEnCours);
        }
    }

    void Start()
    {
        // The static egg counter is reset here because a static value survives scene reloads.
        nbEggs = GameObject.Find("nbEgg").GetComponent<Text>();

        lianes = new List<GameObject>();
        Oeuf_Behaviour.nbEggOnScene = 0;
        Scene actualScene = SceneManager.GetActiveScene();
        fxManager = GetComponentInChildren<FX_Manager>();

        hacker = new Hacker();

        camControl = Camera.main.GetComponent<Camera_Controller>();
        line = GetComponentInChildren<LineRenderer>();
        // Takes the second LineRenderer among the children for the hacker's line, so the object
        // needs at least two; the first one is the gear line.
        hacker.lineHacker = GetComponentsInChildren<LineRenderer>()[1];

        hackerWaring = GameObject.Find("/Main_CANVAS/HackerWarning");

        soundManager = GameObject.Find("SoundManager");
        soundSources = soundManager.GetComponents<AudioSource>();

        glitchEffect = Camera.main.gameObject.GetComponent<Kino.AnalogGlitch>();
        // These static events outlive this object, which is why UnsubrscribeEvents is called
        // before every scene change.
        Oeuf_Behaviour.OnEggValidation += EggValide;
        Oeuf_Behaviour.OnEggDestruction += EggDestroyed;

        if (actualScene.name == "Tutoriel")
        {
            StartCoroutine(Introduction());
        }
        else
        {
            StartCoroutine(IntroductionMainGameplay());
        }
    }

    /// <summary>
    /// Cross-fades by volume only: source 1 plays during normal play and source 2 during a hack,
    /// and both keep running.
    /// </summary>
    private void SwitchMusique(bool toHack)
    {
        if (toHack)
        {
            soundSources[1].volume = 0;
            soundSources[2].volume = 1;
        } else
        {
            soundSources[1].volume = 1;
            soundSources[2].volume = 0;
        }
    }

    IEnumerator TypeText(Text _whereToDisplay, string _messageToDisplay)
    {
        textIsWriting = true;
        _whereToDisplay.text = "";
        foreach (char letter in _messageToDisplay.ToCharArray())
        {
            header.text = "CLICK TO CONTINUE";
            _whereToDisplay.text += letter;
            // Shows typing progress as a percentage, e.g. 10 of 50 characters gives 10*100/50 =
            // 20%.
            header.text = "initialisation " + (_whereToDisplay.text.Length * 100f) / (_messageToDisplay.ToCharArray().Length) + "%";
            yield return new WaitForSeconds(Random.Range(0.01f, 0.03f));
        }
        textIsWriting = false;
    }

    IEnumerator Introduction()
    {
        hackerWaring.SetActive(false);
        canvasIntroduction.SetActive(true);

        header.text = "SYSTEM READY";
        StartCoroutine(TypeText(introduction, "Hello number 6.\nWelcome and congratulations on your promotion."));
        yield return new WaitUntil(() => textIsWriting == false);

        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);
        StartCoroutine(TypeText(introduction, "You will be in charge of the TRANSMISSION.\nIn order to fulfill your task as efficiently as possible, please follow your training carefully."));
        yield return new WaitUntil(() => textIsWriting == false);
        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);
        header.text = "Rotate gears (directional arrows) to feed babies with eggs...";
        introduction.text = "";
        canvasIntroduction.SetActive(false);

        Scene actualScene = SceneManager.GetActiveScene();
        Debug.Log("Scene : " + actualScene);

        StartCoroutine(NewEgg());
    }

    IEnumerator IntroductionMainGameplay()
    {
        hackerWaring.SetActive(false);
        canvasIntroduction.SetActive(true);

        header.text = "SYSTEM READY";
        StartCoroutine(TypeText(introduction, "Your training has been completed successfully.\n."));
        yield return new WaitUntil(() => textIsWriting == false);

        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);
        StartCoroutine(TypeText(introduction, "Today, you must feed babies with 50 eggs in 3 minutes. Otherwise, you'll be demoted."));
        yield return new WaitUntil(() => textIsWriting == false);
        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);
        header.text = "Press Space many times to counter a hacker invasion.";
        introduction.text = "";
        canvasIntroduction.SetActive(false);

        StartCoroutine(NewEggProgress());
    }


    /// <summary>
    /// Tutorial spawn loop. It keeps at most levelEggCount eggs on scene and ends in victory once
    /// levelEggSuccess reaches levelEggCount.
    /// </summary>
    IEnumerator NewEgg()
    {
        SetEggCount();

        fxManager.PlaySound(8);

        yield return new WaitForSeconds(1f);
        InvokeRepeating("DisplayRemainingTime", 0, 1f);
        SetLine();
        while (levelEggSuccess < levelEggCount)
        {
            if (Oeuf_Behaviour.nbEggOnScene < levelEggCount)
            {
                GameObject newEgg = Instantiate(eggPrefab, spawnEgg.position, Quaternion.identity);
                camControl.targets.Add(newEgg.transform);
            }

            yield return new WaitForSeconds(spawnFrequency);

        }

        // Stops the per-second timer before loading the next scene, so it cannot also trigger the
        // EndGame load.
        CancelInvoke();

        Debug.Log("Victory");

        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("MainGameplay");
    }

    /// <summary>
    /// Polled once per second. It starts an attack only when none is running and successes exceed
    /// lastAttack, then pushes lastAttack four eggs ahead. Example: with 2 successes it sets
    /// lastAttack to 6, and the next attack needs 7.
    /// </summary>
    public void CheckHacker()
    {
        if (!isHackInProgress)
        {
            if (levelEggSuccess > lastAttack && lastAttack != 0)
            {
                lastAttack = levelEggSuccess + 4;
                StartCoroutine(HackerAttack(difficulteeHack));
                difficulteeHack += 15;
            }

        }
    }

    /// <summary>
    /// Main gameplay spawn loop. It allows up to levelEggCount + 10 eggs on scene and speeds up
    /// spawning, e.g. from 3 s down to the 1 s floor after 20 spawns.
    /// </summary>
    IEnumerator NewEggProgress()
    {
        // First check comes 5 s in, after SetLine has run 1 s in, so the engrenages array is
        // filled before any attack uses it.
        InvokeRepeating("CheckHacker", 5, 1f);

        Debug.Log("new egg progress");

        SetEggCount();
        fxManager.PlaySound(8);
        yield return new WaitForSeconds(1f);
        InvokeRepeating("DisplayRemainingTime", 0, 1f);
        SetLine();

        while (levelEggSuccess < levelEggCount)
        {
            if (Oeuf_Behaviour.nbEggOnScene < levelEggCount + 10)
            {
                GameObject newEgg = Instantiate(eggPrefab, spawnEgg.position, Quaternion.identity);
                camControl.targets.Add(newEgg.transform);
                spawnFrequency -= 0.1f;
                spawnFrequency = Mathf.Max(1, spawnFrequency);
            }

            yield return new WaitForSeconds(spawnFrequency);

        }

        // Cancels every repeating call on this object, the hacker checks as well as the timer.
        CancelInvoke();

        Debug.Log("Victory");

        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("MainGameplay");
    }

    /// <summary>
    /// Only destruction lowers the on-scene count here; validation just drops the camera target and
    /// bumps the score.
    /// </summary>
    private void EggDestroyed(GameObject _egg)
    {
        Oeuf_Behaviour.nbEggOnScene--;
        Debug.Log("EVENT : EGG DESTROYED");
        camControl.targets.Remove(_egg.transform);
    }

    private void EggValide(GameObject _egg)
    {
        Debug.Log("EVENT : EGG VALIDE");
        camControl.targets.Remove(_egg.transform);
        IncrementValidEgg();
    }

    private void SetEggCount()
    {
        nbEggs.text = "Eggs " + levelEggSuccess + "/" + levelEggCount;
    }

    private void IncrementValidEgg()
    {
        levelEggSuccess++;
        nbEggs.text = "Eggs " + levelEggSuccess + "/" + levelEggCount;
    }

    /// <summary>
    /// Example: 65 seconds gives minutes 1 and secondes 5, padded to "1:05"; once the count drops
    /// below 0 the EndGame scene loads.
    /// </summary>
    void DisplayRemainingTime()
    {
        levelCountDown--;
        if (levelCountDown < 0)
        {
            UnsubrscribeEvents();
            SceneManager.LoadScene("EndGame");
        } else
        {
            int minutes = levelCountDown / 60;
            int secondes = levelCountDown % 60;
            if (secondes < 10)
            {
                time.text = minutes + ":0" + secondes;
            } else
            {
                time.text = minutes + ":" + secondes;
            }
        }
    }

    private void SetLine()
    {
        List<Vector3> pointsLine = new List<Vector3>();

        // Also refreshes engrenages, which HackerAttack indexes by attack level.
        engrenages = FindObjectsOfType<Engrenage_Controller>();

        foreach (Engrenage_Controller engrenage in engrenages)
        {
            pointsLine.Add(engrenage.transform.position);
        }
        line.positionCount = pointsLine.Count;
        line.SetPositions(pointsLine.ToArray());

    }

    /// <summary>
    /// Runs every 0.125 s. It adds 0.0125 progression per step, so each gear falls after roughly 80
    /// steps, about 10 seconds. Reaching the required Space presses at any step counters the
    /// attack. A hacker level of n means n-1 gears are hacked; once it exceeds the gear count, the
    /// player loses.
    /// </summary>
    IEnumerator HackerAttack(int _difficulteDefense)
    {
        isHackInProgress = true;
        hacker.hackerAttackLevel = 1;
        hacker.hackerAttackProgression = 0;
        headerHacking.text = "< ! > HACKING IN PROGRESS < ! >\nPress SPACE to protect your gears";
        defenceFeedBack.fillAmount = 0;
        defenceEnCours = 0;
        fxManager.PlaySound(4);
        yield return new WaitForSeconds(0.3f);
        hackerWaring.SetActive(true);
        SwitchMusique(true);

        while (hacker.hackerAttackLevel <= engrenages.Length)
        {
            if (_difficulteDefense <= defenceEnCours)
            {
                defenceFeedBack.fillAmount = 1;
                headerHacking.text = "Hacker Attack has been countered\nReboot System";

                yield return new WaitForSeconds(3f);

                lastAttack = levelEggSuccess + 4;
                fxManager.PlaySound(5);
                yield return new WaitForSeconds(0.5f);
                fxManager.PlaySound(7);
                fxManager.PlaySound(8);
                ResetHackerAttack();
                isHackInProgress = false;
                yield return null;
                yield break;
            } else
            {
                // Fill shows the share of the presses needed, e.g. 10 of 20 gives 0.5.
                defenceFeedBack.fillAmount = Mathf.Min((float)defenceEnCours / _difficulteDefense, 1);

                if (hacker.hackerAttackProgression < 1)
                {
                    hacker.hackerAttackProgression += 0.25f / 20f;

                }
                else
                {
                    hacker.hackerAttackLevel += 1;
                    // Level was just raised, so level - 2 is the gear that has just fallen: level
                    // 2 hacks index 0.
                    engrenages[hacker.hackerAttackLevel - 2].isHacked = true;
                    var liane = Instantiate(prefab_lianes, engrenages[hacker.hackerAttackLevel - 2].transform.position, Quaternion.identity);
                    // Non-large gears get a half-size vine.
                    if (!engrenages[hacker.hackerAttackLevel - 2].isGrand)
                    {
                        liane.transform.localScale = Vector3.one * 0.5f;
                    }
                    lianes.Add(liane);
                    engrenages[hacker.hackerAttackLevel - 2].UpdateState();
                    Debug.Log(hacker.hackerAttackLevel + " . " + engrenages.Length);

                    hacker.hackerAttackProgression = 0;
                    // Exits before drawing, since the line would need a gear point past the end of
                    // the array.
                    if (hacker.hackerAttackLevel > engrenages.Length)
                    {
                        break;
                    }
                }

                SetHackerGlitch(hacker.hackerAttackProgression);

                List<Vector3> pointsHlineHacker = new List<Vector3>();
                // The hacker line runs from a fixed point through every hacked gear. Its tip is
                // lerped by progression from the previous drawn point, as read from the last step,
                // toward the next gear on the gear line.
                hacker.lineHacker.positionCount = hacker.hackerAttackLevel + 1;

                if(hacker.hackerAttackLevel != 0)
                {
                for (int i = 0; i <= hacker.hackerAttackLevel; i++)
                {
                    if (i == 0)
                    {
                        pointsHlineHacker.Add(new Vector3(0, 20, 0));
                    } else if (i == hacker.hackerAttackLevel)
                    {
                        pointsHlineHacker.Add(Vector3.Lerp(hacker.lineHacker.GetPosition(i - 1), line.GetPosition(i - 1), hacker.hackerAttackProgression));
                    } else
                    {
                        pointsHlineHacker.Add(line.GetPosition(i - 1));
                    }
                }
                hacker.lineHacker.SetPositions(pointsHlineHacker.ToArray());
                }

                yield return new WaitForSeconds(0.5f/4);

            }

        }

        headerHacking.text = "DEFAITE : Victoire du Hacker";
        // Stops the timer and the hacker checks, so no new attack or timeout fires while the
        // defeat text shows.
        CancelInvoke();

        StartCoroutine(DefaiteHacker());

        isHackInProgress = false;
        yield return null;
    }

    /// <summary>
    /// Clears every hacked flag, destroys the vines and zeroes the glitch, restoring normal music
    /// for the next attack.
    /// </summary>
    void ResetHackerAttack()
    {
        hacker.lineHacker.positionCount = 0;

        foreach (Engrenage_Controller engrenage in engrenages)
        {
            engrenage.isHacked = false;
            hackerWaring.SetActive(false);
            engrenage.UpdateState();
            
        }

        // Iterates over a copy so the list is not walked while the objects are destroyed.
        foreach (GameObject liane in lianes.ToArray())
        {
            Destroy(liane);
        }

        glitchEffect.colorDrift = 0;
        glitchEffect.scanLineJitter = 0;

        SwitchMusique(false);
    }

    void SetHackerGlitch(float _modifier)
    {
        // Range(0, 100) returns 0–99, so about 89% of steps give a mild glitch. Its maximum grows
        // with progression, up to 0.15 at 1; the other steps give a strong glitch up to 0.5.
        if (Random.Range(0, 100) > 10)
        {
            fxManager.PlaySound(0);

            glitchEffect.colorDrift = Random.Range(0, 0.1f + _modifier / 20f);
            glitchEffect.scanLineJitter = Random.Range(0, 0.1f + _modifier / 20f);
        }
        else
        {
            fxManager.PlaySound(3);
            glitchEffect.colorDrift = Random.Range(0, 0.5f);
            glitchEffect.scanLineJitter = Random.Range(0, 0.5f);
        }
    }

    IEnumerator DefaiteHacker()
    {
        canvasIntroduction.SetActive(true);
        StartCoroutine(TypeText(introduction, "Hackers will bring peace and humanity to this world.\nYou have saved this world's humanity."));
        yield return new WaitUntil(() => textIsWriting == false);
        header.text = "Press Space to Replay";
        yield return new WaitUntil(() => Input.anyKeyDown);
        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("Menu");
    }

    /// <summary>
    /// Reloads the current scene after the player presses a key, letting them retry the same level.
    /// </summary>
    IEnumerator DefaiteTimer()
    {
        canvasIntroduction.SetActive(true);
        StartCoroutine(TypeText(introduction, "You are disappointing, Number 6.\nYou are too slow, so you are DEMOTED"));
        yield return new WaitUntil(() => textIsWriting == false);
        header.text = "Press Space to Retry";
        yield return new WaitUntil(() => Input.anyKeyDown);
        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
    }
    public void UnsubrscribeEvents()
    {
        Oeuf_Behaviour.OnEggValidation -= EggValide;
        Oeuf_Behaviour.OnEggDestruction -= EggDestroyed;
    }

    /// <summary>
    /// Per-attack state. The attack level and progression drive which gears are hacked and how far
    /// the hacker line's tip has advanced; HackerAttack resets both at the start of each attack.
    /// </summary>
    [System.Serializable]
    public class Hacker
    {
        public LineRenderer lineHacker;
        public int hackerAttackLevel = 1;
        public float hackerAttackProgression = 0;
    }
}
