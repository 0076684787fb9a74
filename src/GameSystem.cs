/*
 * Builds the Main scene. On the first start it resolves paths, writes start-up log lines and reads
 * command-line overrides. On every load it reads the picture list file and lays out one prefab per
 * entry in a centered grid. ReadParam fills the static piclist, and ReadPicture turns that list
 * into objects. Reload changes the list name and reloads the scene, so Start runs again with the
 * new file. Static fields carry paths and settings across scene loads. Escape returns to the
 * Condition scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameSystem : MonoBehaviour
{
    System.DateTime datetime;

    public Camera cam;
    public GameObject prefab;
    public GameObject panel;

    public static bool flag_fading = false;
    public Text TxtMessage;

    private GameObject[] pics;

    /// <summary>
    /// One list entry: an image file name, plus an optional second column that is either a sound
    /// file or a .txt list to switch to.
    /// </summary>
    public class PicList{
        public string picture;
        public string sound;
    }

    /// <summary>
    /// Static so the list outlives the instance; ReadParam clears it first, so each load starts
    /// from an empty list.
    /// </summary>
    public static List<PicList> piclist = new List<PicList>();


    //	1以上Nまでの数を合計値になるように分割してまとめた時の種類
    int[][] loc = new int[][] {
		   new int[]{0},                    //	0
		   new int[]{1},                    //	1

		   new int[]{2},                    //	2
		   new int[]{3},                    //	3
		   new int[]{2,2},                  //	4
		   new int[]{3,2},                  //	5

		   new int[]{3,3},                  //	6
		   new int[]{4,3},                  //	7
		   new int[]{4,4},                  //	8
		   new int[]{3,3,3},                //	9

		   new int[]{3,4,3},                //	10
		   new int[]{4,3,4},                //	11
		   new int[]{4,4,4},                //	12
		   new int[]{4,5,4},                //	13

		   new int[]{5,4,5},                //	14
		   new int[]{5,5,5}                 //	15
    };

    /// <summary>
    /// Set false after the first Start, so later scene loads skip path setup, argument parsing and
    /// load_param.
    /// </summary>
    private static bool flag_only_start = true;
    private static string DataPath = "";
    private static string ProgPath = "";
    private static string Path = "";

    // Start is called before the first frame update
    void Start()
    {
        if(flag_only_start==true){
            TxtMessage.text = "";

            DataPath = Application.dataPath;
            print("DataPath = " + DataPath);
            // Path is the folder above the data path, with a trailing slash; picture folders and
            // the data folder are resolved under it.
            Path = DataPath.Remove(DataPath.LastIndexOf(@"/")) + "/";

            GameSystem.output_log("*** start ***");

            string path = Path + @"data";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            datetime = System.DateTime.Now;
            GameSystem.output_log( datetime.ToString("yyyy/MM/dd") + " " + datetime.ToString("HH:mm:ss") );
            
            GameSystem.output_log("Path = " + Path);
            GameSystem.output_log("DataPath = " + DataPath);
            string[] args = System.Environment.GetCommandLineArgs();
            if(args.Length != 0){
                ProgPath = args[0];
            }
            print("args[0] : " + args[0]);

            // These are the same first-start defaults as in Condition.Start, and setting
            // flag_initialized here makes Condition skip them.
            Condition.Folder = "pic";
            Condition.Param = "start.txt";
            Condition.load_param();
            Condition.flag_initialized = true;

            // args[1] overrides the picture folder and args[2] the list file; a list given as
            // 'set1' becomes 'set1.txt'.
            if(args.Length > 1){
                Condition.Folder = args[1];
                print("args[1] : " + args[1]);
            }
            if(args.Length > 2){
                Condition.Param = args[2];
                print("args[2] : " + args[2]);
                if(!Condition.Param.EndsWith(".txt") && !Condition.Param.EndsWith(".TXT")){
                    Condition.Param = Condition.Param + ".txt";
                }
            }
            print("ProgPath = " + ProgPath);
            GameSystem.output_log("ProgPath = " + ProgPath);
            print("Param = " + Condition.Param);
            GameSystem.output_log("Param = " + Condition.Param);

            flag_only_start = false;
        }


        TxtMessage.enabled = false;

        // The message only reports a missing folder or list; loading still goes ahead, and
        // ReadParam logs and returns when the file is absent.
        if( !System.IO.Directory.Exists(Path + Condition.Folder)){
            TxtMessage.enabled = true;
            TxtMessage.text = "フォルダ（" + Condition.Folder + "）が見つかりません。";
        }else if( !System.IO.File.Exists(Path + Condition.Folder + "/" + Condition.Param)){
            TxtMessage.enabled = true;
            TxtMessage.text = "ファイル（" + Condition.Folder + "\\" + Condition.Param + "）が見つかりません。";
        }else{
            TxtMessage.text = "";
        }
        
        ReadParam();
        ReadPicture();
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape)){
            SceneManager.LoadScene("Condition");
        }

    }

    public void ReadParam()
    {
        // The list is cleared before the existence check, so a missing file leaves it empty and
        // ReadPicture builds nothing.
        piclist.Clear();

        string fname = Path + Condition.Folder + "/" + Condition.Param;
        print("fname = " + fname);

        if(!System.IO.File.Exists(fname)){
            GameSystem.output_log("Error: File not exists.");
            return;
        }else{
            GameSystem.output_data("load", Condition.Folder, Condition.Param);
        }

        GameSystem.output_log("fname = " + fname);

        System.IO.StreamReader sr;
        {
            // Bytes are read once to guess the encoding, since lists may be UTF-8, Shift_JIS,
            // EUC-JP, JIS or UTF-16; UTF-8 when GetCode gives none.
            byte[] bytes = System.IO.File.ReadAllBytes(fname);
            System.Text.Encoding enc = GetCode(bytes);
            sr = new System.IO.StreamReader(fname, enc ?? System.Text.Encoding.UTF8);
        }

        GameSystem.output_log("sr = " + sr);

        while(!sr.EndOfStream){
            string rStr= sr.ReadLine();

            GameSystem.output_log(rStr);

            // Columns are comma separated: the first is the picture, the optional second the sound
            // or command. Each is trimmed of spaces and then of double quotes, so "a.png", "b.wav"
            // gives a.png and b.wav. Extra columns are ignored and lines with a blank picture are
            // dropped.
            string[] wk_array = rStr.Split(',');
            PicList wk = new PicList();
            wk.picture = wk_array[0].Trim();
            if(wk_array.Length > 1){
                wk.sound = wk_array[1].Trim();
            }
            if(!string.IsNullOrEmpty(wk.picture)){
                wk.picture = wk.picture.Trim('"');
            }
            if(!string.IsNullOrEmpty(wk.sound)){
                wk.sound = wk.sound.Trim('"');
            }

            if( !string.IsNullOrWhiteSpace(wk.picture)){
                piclist.Add(wk);
                print(wk.picture + " : " + wk.sound);
            }
        }
        sr.Close();
    }


    public void ReadPicture()
    {
        // At most 15 items are built, which is the largest count the row patterns in loc cover.
        int num = piclist.Count;
        print("n = " + num);
        if(num > 15){
            num = 15;
        }

        pics = new GameObject[num];

        int n = 0;
        foreach(PicList wk in piclist){
            pics[n] = Instantiate(prefab);

            // A one-second wait, counted down in mitayo.Update, blocks selection right after the
            // scene is built.
            pics[n].GetComponent<mitayo>().wait = 1.0f;
            pics[n].GetComponent<mitayo>().picture = wk.picture;
            pics[n].GetComponent<mitayo>().sound = wk.sound;

            string fname = Path + Condition.Folder + "/" + wk.picture;
            print("url = " + fname);
            WWW www = new WWW(fname);

            //  change rawimage and image size
            //
            RawImage rimg = pics[n].GetComponentInChildren<RawImage>();
            if(rimg){
                rimg.texture = www.textureNonReadable;
            }
            int w = rimg.texture.width;
            int h = rimg.texture.height;
            print("rawimage -> width:" + w + " height:" + h);
            // The longer side becomes 1 and the other keeps the aspect ratio: an 800x600 image
            // gets (1, 0.75), and a 600x800 one gets (0.75, 1).
            if(w > h){
                rimg.rectTransform.sizeDelta = new Vector2(1, (float)h/w);
            }else{
                rimg.rectTransform.sizeDelta = new Vector2((float)w/h, 1);
            }

            //  load sound file
            //
            if(wk.sound != null && ((wk.sound.EndsWith(".txt")) || (wk.sound.EndsWith(".TXT")))){
                // A second column ending in .txt is a list name rather than a sound; selecting the
                // item passes it to Reload.
                mitayo item = pics[n].GetComponent<mitayo>();
                item.flag_command = true;
                item.command = wk.sound;
            }else if(wk.sound != null){
                fname = Path + Condition.Folder + "/" + wk.sound;
                www = new WWW(fname);
                // The loop polls until the download finishes, so the clip is complete before it is
                // assigned.
                while(true){
                    if(www.isDone){
                        break;
                    }
                }

                var asrc = pics[n].GetComponent<AudioSource>();
                if(asrc){
                    asrc.clip = www.GetAudioClip();
                }

            }

            ++n;
            // The foreach stops at the capped count, since pics has only num slots.
            if(n>=num)break;
        }

        float x,y;
        x=0.0f; y=0.0f;

        // An item's row is found by adding row sizes from loc[num] until the running total exceeds
        // its index. Rows are 1.5 apart and centered vertically; items are 1.25 apart and centered
        // in their row. For 5 items the pattern is {3,2}: items 0–2 sit at y 0.75 with x -1.25, 0
        // and 1.25, and items 3 and 4 sit at y -0.75 with x -0.625 and 0.625.
        for(int n1=0;n1<num;n1++){
            int ii;
            int wk_ii = 0;
            int nn1 = loc[num].Length;

            for(ii=0;ii<nn1;ii++){
                y = 0.75f * (nn1-1) - 1.5f * ii;
                int wk_num = loc[num][ii];
                wk_ii += wk_num;
                if(n1 < wk_ii){
                    x = -(0.625f * (wk_num - 1)) + 1.25f *(n1 - (wk_ii - wk_num));
                    break;
                }
            }

            pics[n1].transform.localPosition = new Vector3(x, y, 0.0f);
        }

        // The orthographic size grows with the row count so one, two or three rows fit; an empty
        // list uses the one-row pattern.
        if(loc[num].Length == 1){
            cam.orthographicSize = 1.3f;
        }else if(loc[num].Length == 2){
            cam.orthographicSize = 1.75f;
        }else{
            cam.orthographicSize = 2.25f;
        }
    }

    /// <summary>
    /// Main is reloaded with the new list name in the same folder. flag_only_start is already
    /// false, so Start skips setup and rebuilds the grid from that list.
    /// </summary>
    public void Reload(string fname)
    {
        Condition.Param = fname;
        SceneManager.LoadScene("Main");
    }

    /// <summary>
    /// Appends one Shift_JIS row to data/&lt;yyyyMMdd&gt;.csv under the working directory: date,
    /// time, then the three given fields. The time format ends in a comma, which supplies the
    /// separator before str1.
    /// </summary>
    public static void output_data(string str1, string str2, string str3)
    {
        System.DateTime datetime = System.DateTime.Now;
        string fname = "data/" + datetime.ToString("yyyyMMdd") + ".csv";
        string str = datetime.ToString("yyyy/MM/dd") + "," + datetime.ToString("HH:mm:ss,") + str1 + "," + str2 + "," + str3;

        System.IO.StreamWriter sw = new System.IO.StreamWriter(fname, true, System.Text.Encoding.GetEncoding("shift_jis"));
        sw.Write(str + "\n");
        sw.Close();
    }


    /// <summary>
    /// Appends one line to log.txt in the working directory, as output_data appends its rows.
    /// </summary>
    public static void output_log(string str)
    {
        System.IO.StreamWriter sw = new System.IO.StreamWriter("log.txt", true, System.Text.Encoding.GetEncoding("shift_jis"));
        sw.Write(str + "\n");
        sw.Close();
    }

    /// <summary>
    /// Encodes src as ASCII, converts those bytes to destEnc and decodes them with destEnc, so only
    /// the ASCII range of src is carried through.
    /// </summary>
    public static string ConvertEncoding(string src, System.Text.Encoding destEnc)
    {
        byte[] srcBytes = System.Text.Encoding.ASCII.GetBytes(src);
        byte[] destBytes = System.Text.Encoding.Convert(
            System.Text.Encoding.ASCII, destEnc, srcBytes);
        return destEnc.GetString(destBytes);
    }

    /// <summary>
    /// Guesses a byte array's encoding in stages and returns null when it cannot decide, binary
    /// data included; ReadParam then falls back to UTF-8.
    /// </summary>
    public static System.Text.Encoding GetCode(byte[] bytes)
    {
        int max = bytes.Length;

        byte b1, b2, b3, b4;

        bool isBinary = false;
        // A byte of 0x06 or below, 0x7f or 0xff marks the data as binary. A zero followed by a
        // byte up to 0x7f returns little-endian UTF-16 at once, matching ASCII text stored as two
        // bytes per character.
        for (int i = 0; i < max; i++)
        {
            b1 = bytes[i];
            if (b1 <= 0x06 || b1 == 0x7f || b1 == 0xff)
            {
                //'binary
                isBinary = true;
                if (b1 == 0x00 && i < max - 1 && bytes[i + 1] <= 0x7f)
                {
                    //normal 'unicode
                    return System.Text.Encoding.Unicode;
                }
            }
        }
        if (isBinary)
        {
            return null;
        }

        //not binary
//判別
        //Encode.None
        bool notJapanese = true;
        // With no escape byte and no byte of 0x80 or above, the text is treated as plain ASCII.
        for (int i = 0; i < max; i++)
        {
            b1 = bytes[i];
            if (b1 == 0x1b || 0x80 <= b1)
            {
                notJapanese = false;
                break;
            }
        }
        if (notJapanese)
        {
            return System.Text.Encoding.ASCII;
        }

        // An escape byte that starts one of the listed JIS escape sequences selects code page
        // 50220, the ISO-2022-JP form of JIS.
        for (int i = 0; i < max - 2; i++)
        {
            b1 = bytes[i];
            b2 = bytes[i + 1];
            b3 = bytes[i + 2];

            if (b1 == 0x1b)
            {
                if (b2 == 0x24 && b3 == 0x40)
                {
                    //Encode.JIS_0208_1978
                    return System.Text.Encoding.GetEncoding(50220);
                }

                if (b2 == 0x24 && b3 == 0x42)
                {
                    //Encode.JIS_0208_1983
                    return System.Text.Encoding.GetEncoding(50220);
                }

                if (b2 == 0x28)
                {
                    if (b3 == 0x42 || b3 == 0x4A)
                    {
                        //Encode.JIS_ASC
                        return System.Text.Encoding.GetEncoding(50220);
                    }
                }

                if (b2 == 0x28 && b3 == 0x49)
                {
                    //Encode.JIS_KANA
                    return System.Text.Encoding.GetEncoding(50220);
                }

                if (i < max - 3)
                {
                    b4 = bytes[i + 3];
                    if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44)
                    {
                        //Encode.JIS_0212
                        return System.Text.Encoding.GetEncoding(50220);
                    }

                    if (i < max - 5 &&
                        b2 == 0x26 && b3 == 0x40 && b4 == 0x1B &&
                        bytes[i + 4] == 0x24 && bytes[i + 5] == 0x42)
                    {
                        //Encode.JIS_0208_1990
                        return System.Text.Encoding.GetEncoding(50220);
                    }
                }
            }
        }

//上記のどのパターンでもなければ、
//EUC、SJIS、UTF8の優先順位で多い方を判別

        int sjis = 0;
        int euc = 0;
        int utf8 = 0;
        // Each of the three loops counts bytes that fit its encoding's two- or three-byte
        // patterns, and steps past a match so no pair is counted twice within one loop.
        for (int i = 0; i < max - 1; i++)
        {
            b1 = bytes[i];
            b2 = bytes[i + 1];
            if (((0x81 <= b1 && b1 <= 0x9f) || (0xe0 <= b1 && b1 <= 0xfc)) &&
                ((0x40 <= b2 && b2 <= 0x7e) || (0x80 <= b2 && b2 <= 0xfc)))
            {
                //SJIS
                sjis += 2;
                i++;
            }
        }
        for (int i = 0; i < max - 1; i++)
        {
            b1 = bytes[i];
            b2 = bytes[i + 1];
            if (((0xa1 <= b1 && b1 <= 0xfe) && (0xa1 <= b2 && b2 <= 0xfe)) ||
                (b1 == 0x8e && (0xa1 <= b2 && b2 <= 0xdf)))
            {
                //EUC
                euc += 2;
                i++;
            }
            else if (i < max - 2)
            {
                b3 = bytes[i + 2];
                if (b1 == 0x8f && (0xa1 <= b2 && b2 <= 0xfe) &&
                    (0xa1 <= b3 && b3 <= 0xfe))
                {
                    //EUC
                    euc += 3;
                    i += 2;
                }
            }
        }
        for (int i = 0; i < max - 1; i++)
        {
            b1 = bytes[i];
            b2 = bytes[i + 1];
            if ((0xc0 <= b1 && b1 <= 0xdf) && (0x80 <= b2 && b2 <= 0xbf))
            {
                //UTF8
                utf8 += 2;
                i++;
            }
            else if (i < max - 2)
            {
                b3 = bytes[i + 2];
                if ((0xe0 <= b1 && b1 <= 0xef) && (0x80 <= b2 && b2 <= 0xbf) &&
                    (0x80 <= b3 && b3 <= 0xbf))
                {
                    //UTF8
                    utf8 += 3;
                    i += 2;
                }
            }
        }

        // Only a strict maximum wins, and a tie returns null. For the bytes E3 81 82, the
        // Shift_JIS loop counts 2 from the first pair, the EUC loop counts 0 and the UTF-8 loop
        // counts 3, so UTF-8 is returned.
        if (euc > sjis && euc > utf8)
        {
            //Encode.EUC
            return System.Text.Encoding.GetEncoding(51932);
        }
        else if (sjis > euc && sjis > utf8)
        {
            //Encode.SJIS
            return System.Text.Encoding.GetEncoding(932);
        }
        else if (utf8 > euc && utf8 > sjis)
        {
            //Encode.UTF8
            return System.Text.Encoding.UTF8;
        }

        return null;

    }
}
