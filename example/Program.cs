// The console host: does the Unity player's part for the game in src/. It loads the scene, runs
// frames, passes clicks and typing in and prints the screen as text.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using cn.bmob.api;

public static class Host {
    /// <summary>
    /// Seconds per simulated frame, a 30 fps clock; every command advances Time by whole frames of
    /// this size.
    /// </summary>
    public const float Frame = 1f / 30;
    /// <summary>
    /// Root of the loaded scene; Find paths and the printed screen both start here, and Load
    /// replaces it on each scene load.
    /// </summary>
    public static GameObject Canvas;
    static bool quit;

    public static void Main() {
        // Application.Quit from the game sets this flag, so the loop ends after printing the
        // current screen.
        Application.quitting += () => quit = true;
        Start();
        Console.WriteLine(Screen());
        string line;
        // Stops on the quit flag, at end of input (ReadLine gives null) or on the word quit; a
        // blank line reaches Command and fails there with the usage text.
        while (!quit && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
            // A failing command prints its exception type and message, the loop goes on, and the
            // screen is printed either way.
            try {
                Command(line.Trim());
            } catch (Exception e) {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
            Console.WriteLine(Screen());
        }
    }

    public static void Start() {
        // LoadScene calls this loader, so it must be set first.
        SceneManager.loader = Load;
        SceneManager.LoadScene("Start");
        // One frame, so the new behaviours run Start before the first screen is printed.
        MonoBehaviour.RunFrame(Frame);
    }

    // The scene "Start": everything else is made as the scripts look it up.
    static void Load(string scene) {
        // With no scene file, Transform.Find builds each named child the first time it is asked
        // for, so these lookups create the hierarchy.
        Canvas = new GameObject("Canvas");
        Canvas.AddComponent<StartGame>();
        Canvas.AddComponent<Music>();
        Canvas.AddComponent<BmobUnity>();
        Canvas.AddComponent<HelloBmob>();
        Canvas.transform.Find("Stock").gameObject.AddComponent<ViewStock>();
        // These panels start hidden; Show skips inactive objects, so they stay off the screen
        // until a script activates them.
        foreach (string panel in new[] { "Stock/End", "Stock/Dialog", "Stock/BuyPanel", "Stock/SellPanel", "Stock/Ranklist",
            "Stock/ShowRole", "Box/MagicBox/Yes", "Box/MagicBox/No" }) {
            Canvas.transform.Find(panel).gameObject.SetActive(false);
        }
        // The scene's own wiring: Finish opens the ranking panel that the online ranking fills.
        GameObject ranklist = Canvas.transform.Find("Stock/Ranklist").gameObject;
        Canvas.transform.Find("Stock/End/Finish").GetComponent<Button>().onClick.AddListener(() => ranklist.SetActive(true));
    }

    public static void Command(string line) {
        // At most three parts, so the text of type keeps its spaces: "type A/B hello world" gives
        // words[2] = "hello world".
        string[] words = line.Split(' ', 3);
        switch (words[0]) {
            case "click":
                Get<Button>(words[1]).onClick.Invoke();
                break;
            case "type":
                // type with no text clears the field.
                Get<InputField>(words[1]).text = words.Length > 2 ? words[2] : "";
                break;
            case "wait":
                // One frame per Frame of the given seconds: wait 1 runs 30 frames and wait 0 none;
                // it returns before the extra frame below.
                for (double t = 0; t < double.Parse(words[1]); t += Frame) MonoBehaviour.RunFrame(Frame);
                return;
            default:
                throw new ArgumentException("commands: click PATH, type PATH TEXT, wait SECONDS, quit");
        }
        // click and type run one frame, so Update sees the change before the screen is printed.
        MonoBehaviour.RunFrame(Frame);
    }

    // PATH is relative to Canvas; a number names a child by its place.
    public static Transform Find(string path) {
        // Unlike Transform.Find, this walk never creates objects: a missing part throws.
        Transform t = Canvas.transform;
        foreach (string part in path.Split('/')) {
            Transform next = null;
            for (int i = 0; i < t.childCount && next == null; i++) {
                // A part matches a child by name or by its place as a number; the first matching
                // child in order wins.
                if (t.GetChild(i).name == part || part == i.ToString()) next = t.GetChild(i);
            }
            t = next ?? throw new ArgumentException(path + " is not there");
        }
        return t;
    }

    /// <summary>
    /// Throws if the component is missing, where the stub's GetComponent would add one.
    /// </summary>
    static T Get<T>(string path) where T : Component =>
        Find(path).gameObject.TryGetComponent(out T c) ? c : throw new ArgumentException(path + " has no " + typeof(T).Name);

    public static string Screen() {
        var screen = new StringBuilder();
        // Clips played since the last screen; clearing the list after means each is shown once.
        foreach (var (source, clip) in AudioSource.started) screen.AppendLine("♪ " + source.name + ": " + clip.name);
        AudioSource.started.Clear();
        Show(Canvas.transform, "", screen);
        return screen.ToString();
    }

    static void Show(Transform t, string path, StringBuilder screen) {
        // An inactive object hides its whole subtree, as activeInHierarchy would.
        if (!t.gameObject.activeSelf) return;
        // Lines after the first are indented four spaces under the path.
        if (t.gameObject.TryGetComponent(out Text text)) screen.AppendLine(path + ": " + text.text.Replace("\n", "\n    "));
        for (int i = 0; i < t.childCount; i++) {
            Transform child = t.GetChild(i);
            string part = child.name;
            // A name shared with a sibling is printed as the child's place, which Find accepts:
            // two children named Item at places 1 and 2 print as 1 and 2.
            for (int j = 0; j < t.childCount; j++) {
                if (j != i && t.GetChild(j).name == part) part = i.ToString();
            }
            Show(child, path == "" ? part : path + "/" + part, screen);
        }
    }
}
