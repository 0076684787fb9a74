// Plays the Unity engine's part for src/: builds the "Main" and "Condition" scenes in code, runs
// the frames at a fixed step, and takes the screen, keyboard, mouse and eye tracker from commands
// typed on standard input (see README.md).
using System;
using System.Globalization;
using System.Linq;
using Tobii.Gaming;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds the command loop and the input state that commands leave for the next frame; gaze and
/// click are indices into the list of active pictures that Frame builds, and -1 means none.
/// </summary>
static class Program
{
    /// <summary>
    /// Seconds per simulated frame: "wait 1" runs Math.Round(1 / 0.02) = 50 frames.
    /// </summary>
    const float step = 0.02f;
    /// <summary>
    /// Stays set across frames until the next gaze command; -1 or any index past the last picture
    /// matches no i in Frame, so no picture has focus.
    /// </summary>
    static int gaze = -1;
    /// <summary>
    /// A click lasts one frame: Frame sends it, then resets this to -1.
    /// </summary>
    static int click = -1;

    static void Main()
    {
        // Built before the first scene load, so that load's clearing of Engine.objects drops the
        // prefab from the scene list; the closure keeps it alive and hands the same prefab to
        // every later build of Main.
        GameObject prefab = Picture();
        SceneManager.scenes["Main"] = () => BuildMain(prefab);
        SceneManager.scenes["Condition"] = BuildCondition;
        // LoadScene only records the name; Apply builds the scene now, because no frame has run
        // yet to apply it.
        SceneManager.LoadScene("Main");
        SceneManager.Apply();
        // Runs one command per line until input ends or Application.Quit sets Engine.quit;
        // Engine.Call prints what a command throws (a bad number, an unknown key name) and the
        // loop goes on. Splitting into at most 3 parts keeps spaces in the last word, so "type
        // folder my pics" sets the text "my pics".
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null;)
            Engine.Call(() => Command(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)));
    }

    static void Command(string[] w)
    {
        // A blank line splits into an empty array, so FirstOrDefault gives null and the case null
        // does nothing.
        switch (w.FirstOrDefault())
        {
            case "wait":
                // "wait 1.7" runs 85 frames, while "wait 0.005" rounds 0.25 down to 0 and runs
                // none; the loop also stops as soon as a frame quits.
                for (int i = (int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) / step); i > 0 && !Engine.quit; i--) Frame();
                break;
            case "gaze":
                // "gaze" with no index clears the focus from every picture.
                gaze = w.Length > 1 ? int.Parse(w[1]) : -1;
                break;
            case "click":
                click = int.Parse(w[1]);
                break;
            case "key":
                // The first key counts as pressed (GetKeyDown and GetKey) and the optional second
                // one only as held (GetKey); Engine.Frame clears both, so they last for the first
                // frame of the next wait only.
                Input.down.Add(Enum.Parse<KeyCode>(w[1]));
                if (w.Length > 2) Input.held.Add(Enum.Parse<KeyCode>(w[2]));
                break;
            case "axis":
                // Axis values are never cleared by a frame, so they keep acting until set again.
                Input.axes[w[1]] = float.Parse(w[2], CultureInfo.InvariantCulture);
                break;
            case "type":
                // Find only sees active objects, so naming a field that is not in the current
                // scene throws, which Engine.Call prints.
                InputField field = GameObject.Find(w[1]).GetComponent<InputField>();
                field.text = w.Length > 2 ? w[2] : "";
                // Runs the field's handler at once, outside any frame, as the end of an edit does.
                field.onEndEdit.Invoke();
                break;
            case "show":
                Show();
                break;
            case null:
                break;
            default:
                Console.WriteLine("unknown command: " + string.Join(' ', w));
                break;
        }
    }

    /// <summary>The eye tracker and the pointer act on the board's pictures, in list order.</summary>
    static void Frame()
    {
        // Rebuilt every frame in Engine.objects order, so indices follow the creation order of the
        // clones now active and shift when a new board replaces them.
        mitayo[] pictures = Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<mitayo>()).Where(m => m != null).ToArray();
        // Focus is set before the frame runs, so each behaviour's Update sees this frame's gaze.
        for (int i = 0; i < pictures.Length; i++) pictures[i].GetComponent<GazeAware>().HasGazeFocus = i == gaze;
        if (click >= 0 && click < pictures.Length)
        {
            IPointerDownHandler handler = pictures[click];
            // Goes through Engine.Call, so a throwing handler is printed and the frame still runs.
            Engine.Call(() => handler.OnPointerDown(new PointerEventData()));
        }
        click = -1;
        Engine.Frame(step);
    }

    static void Show()
    {
        // Prints one line per active object in creation order, followed by a field for each
        // component it has.
        foreach (GameObject o in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Transform t = o.transform;
            string line = o.name + " pos=" + V(t.position) + " scale=" + V(t.localScale);
            // A Text adds its message only while enabled, so a hidden message prints nothing.
            // Reading a Renderer's material makes its own copy the first time.
            foreach (Component c in o.components)
                line += c switch
                {
                    mitayo m => " picture=" + m.picture,
                    RawImage r => " texture=" + r.texture.width + "x" + r.texture.height + " size=" + F(r.rectTransform.sizeDelta.x) + "x" + F(r.rectTransform.sizeDelta.y),
                    Renderer r => " alpha=" + F(r.material.color.a),
                    Image i => " fade=" + F(i.color.a),
                    Text x when x.enabled => " message=" + x.text,
                    Camera cam => " size=" + F(cam.orthographicSize),
                    InputField f => " text=" + f.text + (f.isFocused ? " (focused)" : ""),
                    CameraMove2 => " rotation=(" + F(t.rotation.x) + ", " + F(t.rotation.y) + ", " + F(t.rotation.z) + ", " + F(t.rotation.w) + ")",
                    _ => ""
                };
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Prints at most three decimals with trailing zeros dropped: 0.75 gives "0.75", 1.0 gives "1",
    /// 0.9274 gives "0.927".
    /// </summary>
    static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
    static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

    /// <summary>The picture prefab, kept out of the scene: the next scene load clears it from there.</summary>
    static GameObject Picture()
    {
        GameObject picture = new GameObject("Picture");
        picture.AddComponent<mitayo>();
        picture.AddComponent<GazeAware>();
        picture.AddComponent<AudioSource>();
        GameObject image = new GameObject("Image");
        image.transform.SetParent(picture.transform);
        image.AddComponent<RawImage>();
        GameObject highlight = new GameObject("Highlight");
        highlight.transform.SetParent(picture.transform);
        // The highlight starts fully transparent, so a picture never gazed at shows alpha=0.
        highlight.AddComponent<Renderer>().sharedMaterial.color = new Color(1, 1, 1, 0);
        highlight.AddComponent<Select>();
        return picture;
    }

    static void BuildMain(GameObject prefab)
    {
        GameObject rig = new GameObject("CameraRig");
        // Tilted as well as turned, so that R has a pitch and roll to drop.
        rig.transform.rotation = new Quaternion(0.2f, 0.3f, 0.1f, 0.927f);
        Camera cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.SetParent(rig.transform);
        // The rig moves and turns, and the camera under it follows through its parent link.
        rig.AddComponent<CameraMove2>().cam = cam.gameObject;
        GameSystem system = new GameObject("GameSystem").AddComponent<GameSystem>();
        system.cam = cam;
        system.prefab = prefab;
        system.TxtMessage = new GameObject("Message").AddComponent<Text>();
        new GameObject("Fade").AddComponent<Image>().gameObject.AddComponent<FadeIn>();
    }

    /// <summary>The end of each field's edit calls its handler, as the scene's wiring does in Unity.</summary>
    static void BuildCondition()
    {
        Condition c = new GameObject("Condition").AddComponent<Condition>();
        // Each field goes under the Condition object, with the handler that handles its end of
        // edit.
        c.input_folder = Field(c, "folder", c.OnTextFolderChanged);
        c.input_file = Field(c, "file", c.OnTextFileChanged);
        c.input_threshold1 = Field(c, "threshold1", c.OnText1Changed);
        c.input_threshold2 = Field(c, "threshold2", c.OnText2Changed);
        c.input_zoom1 = Field(c, "zoom1", c.OnText3Changed);
        c.input_zoom2 = Field(c, "zoom2", c.OnText4Changed);
        c.input_wait_next = Field(c, "wait_next", c.OnText5Changed);
    }

    /// <summary>
    /// Names the object after the field, so a "type" command can find it by that name with
    /// GameObject.Find.
    /// </summary>
    static InputField Field(Condition c, string name, Action onEndEdit)
    {
        GameObject o = new GameObject(name);
        o.transform.SetParent(c.transform);
        InputField field = o.AddComponent<InputField>();
        field.onEndEdit.AddListener(onEndEdit);
        return field;
    }
}
