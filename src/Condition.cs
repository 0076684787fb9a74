/*
 * Settings screen that edits the shared static parameters each selectable picture reads, saves
 * them to data/_param.txt, and switches to the Main scene. The statics outlive scene loads, so
 * values typed here reach the next Main scene. flag_initialized makes the defaults and the saved
 * file apply only on the first start, whether that happens here or in GameSystem. Each field's
 * change handler clamps and stores its value. Keys move focus, reset the defaults, open Main, or
 * save and quit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Condition : MonoBehaviour
{
    public InputField input_folder;
    public InputField input_file;
    public InputField input_threshold1;
    public InputField input_threshold2;
    public InputField input_zoom1;
    public InputField input_zoom2;
    public InputField input_wait_next;
    public static float threshold1 = 0.5f;
    public static float threshold2 = 0.5f;
    public static float zoom1 = 1.2f;
    public static float zoom2 = 1.4f;
    public static float wait_next = 1.0f;
    public static string Folder = "";
    public static string Param = "";
    public static bool flag_initialized = false;

    /// <summary>
    /// Tab order for focus cycling; input_threshold2 is not among the six entries, so Tab never
    /// lands on it.
    /// </summary>
    InputField[] focus = new InputField[6];
    int focus_index = 0;

    // Start is called before the first frame update
    void Start()
    {
        focus[0] = input_folder;
        focus[1] = input_file;
        focus[2] = input_threshold1;
        focus[3] = input_zoom1;
        focus[4] = input_zoom2;
        focus[5] = input_wait_next;

        // Only the first visit applies defaults and the saved file; later visits show whatever the
        // statics already hold.
        if(flag_initialized == false){
            Folder = "pic";
            Param = "start.txt";
            load_param();
            flag_initialized = true;
        }

        input_folder.text = Folder;
        input_file.text = Param;
        input_threshold1.text = threshold1.ToString();
        input_threshold2.text = threshold2.ToString();
        input_zoom1.text = zoom1.ToString();
        input_zoom2.text = zoom2.ToString();
        input_wait_next.text = wait_next.ToString();

        focus[focus_index].ActivateInputField();
    }

    // Update is called once per frame
    void Update()
    {
        // The branches are exclusive, so Enter wins if it is pressed in the same frame as Alt+R or
        // Escape.
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
            to_main();
        }else if(Input.GetKeyDown(KeyCode.R) && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))){
            reset_condition();
        }else if(Input.GetKeyDown(KeyCode.Escape)){
            quit();
        }

        if(Input.GetKeyDown(KeyCode.Tab)){
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
                // Focus wraps at both ends: Shift+Tab from index 0 goes to 5, and Tab from 5 goes
                // to 0.
                --focus_index;
                if(focus_index < 0){
                    focus_index = focus.Length - 1;
                }
            }else{
                ++focus_index;
                if(focus_index >= focus.Length){
                    focus_index = 0;
                }
            }
            focus[focus_index].ActivateInputField();
        }
    }

    public void reset_condition()
    {
        threshold1 = 0.5f;
        threshold2 = 0.5f;
        zoom1 = 1.2f;
        zoom2 = 1.4f;
        wait_next = 1.0f;
        input_threshold1.text = threshold1.ToString();
        input_threshold2.text = threshold2.ToString();
        input_zoom1.text = zoom1.ToString();
        input_zoom2.text = zoom2.ToString();
        input_wait_next.text = wait_next.ToString();
    }

    public void to_main()
    {
        SceneManager.LoadScene("Main");
    }

    public void quit()
    {
        //  save process
        save_param();

        // The end marker is logged only after the parameters are saved, and Application.Quit has
        // no effect inside the editor.
        GameSystem.output_log("*** end ***\n");
        Application.Quit();     //  quit
    }

    public void OnText1Changed()
    {
        // Convert.ToSingle throws on text that is not a number, leaving threshold1 unchanged.
        // Parsed values are clamped to 0.1–5.0, so 7 becomes 5.0.
        float val = System.Convert.ToSingle(input_threshold1.text);
        if(val <= 0.1f){
            val = 0.1f;
        }else if(val >= 5.0f){
            val = 5.0f;
        }

        threshold1 = val;
    }

    public void OnText2Changed()
    {
        float val = System.Convert.ToSingle(input_threshold2.text);
        if(val <= 0.1f){
            val = 0.1f;
        }else if(val >= 5.0f){
            val = 5.0f;
        }

        threshold2 = val;
    }

    public void OnText3Changed()
    {
        // Zoom factors are held between 1.0 and 2.0, so 0.8 becomes 1.0.
        float val = System.Convert.ToSingle(input_zoom1.text);
        if(val <= 1.0f){
            val = 1.0f;
        }else if(val >= 2.0f){
            val = 2.0f;
        }

        zoom1 = val;
    }

    public void OnText4Changed()
    {
        float val = System.Convert.ToSingle(input_zoom2.text);
        if(val <= 1.0f){
            val = 1.0f;
        }else if(val >= 2.0f){
            val = 2.0f;
        }

        zoom2 = val;
    }

    public void OnText5Changed()
    {
        // The wait is clamped to 0–5 seconds, so negative input becomes 0.
        float val = System.Convert.ToSingle(input_wait_next.text);
        if(val <= 0.0f){
            val = 0.0f;
        }else if(val >= 5.0f){
            val = 5.0f;
        }

        wait_next = val;
    }

    public void OnTextFolderChanged()
    {
        string val = input_folder.text;

        Folder = val;
	}

	public void OnTextFileChanged()
    {
        string val = input_file.text;
        // A missing extension is appended, so 'list' becomes 'list.txt'; only the all-lower and
        // all-upper forms count as present.
        if(!val.EndsWith(".txt") && !val.EndsWith(".TXT")){
            val = val + ".txt";
        }

        Param = val;
	}

    /// <summary>
    /// Reads key = value lines, trimming both sides. Lines without '=' and unknown keys are
    /// skipped, and values are stored without the clamping the text handlers apply. For 'zoom1 =
    /// 1.3' the split gives zoom1 and 1.3. A missing file leaves the current statics untouched.
    /// </summary>
    public static void load_param()
    {
        string dir = Application.dataPath;
        // prog_path becomes the folder above the data path, with its trailing slash; save_param
        // builds its path from it, so it must be set here first.
        prog_path = dir.Substring(0, dir.LastIndexOf("/")+1);
        string path = prog_path + @"data/";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }

        string fname = path + "_param.txt";
        print("load fname = " + fname);
        if(!System.IO.File.Exists(fname)){
            print("file not exists.");
            return;
        }
        using System.IO.StreamReader sr = new System.IO.StreamReader(fname);

        while(!sr.EndOfStream){
            string rStr= sr.ReadLine();
            print(rStr);
            string[] wk_array = rStr.Split('=');
            for(int i=0;i<wk_array.Length;i++){
                wk_array[i]=wk_array[i].Trim();
                print("[" + wk_array[i] + "]");
            }
            if(wk_array.Length >= 2){
                if(wk_array[0] == "threshold1"){
                    threshold1 = System.Convert.ToSingle(wk_array[1]);
                }else if(wk_array[0] == "threshold2"){
                    threshold2 = System.Convert.ToSingle(wk_array[1]);
                }else if(wk_array[0] == "zoom1"){
                    zoom1 = System.Convert.ToSingle(wk_array[1]);
                }else if(wk_array[0] == "zoom2"){
                    zoom2 = System.Convert.ToSingle(wk_array[1]);
                }else if(wk_array[0] == "wait_next"){
                    wait_next = System.Convert.ToSingle(wk_array[1]);
                }
            }
        }
        sr.Close();
    }

    private static string prog_path = "";
    /// <summary>
    /// Overwrites data/_param.txt under prog_path with all five values, in the key = value form
    /// that load_param reads back.
    /// </summary>
    private void save_param()
    {
        string rStr;

        string path = prog_path + @"data/";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }

        string fname = path + "_param.txt";
        print("save fname = " + fname);
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fname);
        System.IO.StreamWriter sw = fileInfo.CreateText();

        rStr = "threshold1 = " + threshold1.ToString();
        sw.WriteLine(rStr);
        rStr = "threshold2 = " + threshold2.ToString();
        sw.WriteLine(rStr);
        rStr = "zoom1 = " + zoom1.ToString();
        sw.WriteLine(rStr);
        rStr = "zoom2 = " + zoom2.ToString();
        sw.WriteLine(rStr);
        rStr = "wait_next = " + wait_next.ToString();
        sw.WriteLine(rStr);

        sw.Flush();
        sw.Close();
    }
}
