/*
 * Runs the built program as a separate dotnet process, one per test, in a temporary folder that
 * xUnit's new instance per test makes and Dispose deletes. Pic writes the picture lists and media
 * into pic/, and Run pipes in a command script and returns everything printed. The tests then
 * check the "show" lines with InOrder or Count, or read what the program wrote: the day's CSV
 * under data/, data/_param.txt or log.txt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Each test starts the program from example/ as a process, in a new folder holding the test's own
/// pic/, and feeds it commands on standard input.
/// </summary>
public class Sessions : IDisposable
{
    static readonly Encoding sjis;
    static Sessions()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Shift_JIS is used to write a list in that encoding and to read the CSV and log the
        // program writes.
        sjis = Encoding.GetEncoding("shift_jis");
    }

    readonly string dir = Directory.CreateTempSubdirectory("board").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>Writes pic/: the lists, a 800x600 a.png (a PNG header is all the size needs), b.png, and a.wav, b.wav.</summary>
    void Pic(string start, Encoding encoding = null, params string[] more)
    {
        Directory.CreateDirectory(dir + "/pic");
        File.WriteAllBytes(dir + "/pic/start.txt", (encoding ?? Encoding.ASCII).GetBytes(start));
        // Extra files come in name and content pairs and are written as UTF-8 text.
        for (int i = 0; i < more.Length; i += 2) File.WriteAllText(dir + "/pic/" + more[i], more[i + 1]);
        byte[] png = Convert.FromHexString("89504E470D0A1A0A0000000D494844520000032000000258080200000000000000000000004944415400000000");
        File.WriteAllBytes(dir + "/pic/a.png", png);
        File.WriteAllBytes(dir + "/pic/b.png", png);
        // Four zero bytes suffice: the stub WWW only needs the file to exist to name a clip after
        // it.
        File.WriteAllBytes(dir + "/pic/a.wav", new byte[4]);
        File.WriteAllBytes(dir + "/pic/b.wav", new byte[4]);
    }

    string Run(string args, params string[] commands)
    {
        // The working folder makes the program's relative paths (pic/, data/, log.txt) land in the
        // test's folder; UTF-8 output keeps the Japanese messages comparable.
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        start.ArgumentList.Add(typeof(GameSystem).Assembly.Location);
        // "pic none" becomes two arguments, folder pic and list none.
        foreach (string arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries)) start.ArgumentList.Add(arg);
        using Process p = Process.Start(start);
        p.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing input makes ReadLine return null after the last command, so Main's loop ends and
        // the process exits.
        p.StandardInput.Close();
        // Reading to the end before WaitForExit keeps a full output pipe from blocking the child.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>
    /// The CSV is named after today's date, as yyyyMMdd.
    /// </summary>
    string Data() => File.ReadAllText(dir + "/data/" + DateTime.Now.ToString("yyyyMMdd") + ".csv", sjis);

    /// <summary>Each part is found after the one before it.</summary>
    static void InOrder(string output, params string[] parts)
    {
        int at = 0;
        foreach (string part in parts)
        {
            // The search resumes past the previous match, so a part listed twice must appear twice
            // in that order.
            int found = output.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "not found after " + at + ": " + part + "\n" + output);
            at = found + part.Length;
        }
    }

    /// <summary>
    /// Counts matching lines, not occurrences within a line.
    /// </summary>
    static int Count(string output, string part) => output.Split('\n').Count(l => l.Contains(part));

    [Fact]
    public void Board_start_lays_out_seven_pictures_in_rows_of_4_and_3()
    {
        // The first line names no sound: it is laid out all the same.
        Pic("a.png\n" + string.Concat(Enumerable.Repeat("a.png, a.wav\n", 6)));
        string output = Run("", "wait 0.1", "show");
        // Rows of 4 and 3, 1.25 apart in x (±0.625 and ±1.875, then -1.25, 0 and 1.25), at y 0.75
        // and -0.75; the camera's size is 1.75.
        InOrder(output, "Camera pos=(0, 0, 0) scale=(1, 1, 1) size=1.75",
            "Picture(Clone) pos=(-1.875, 0.75, 0)", "Image pos=(-1.875, 0.75, 0) scale=(1, 1, 1) texture=800x600 size=1x0.75",
            "Picture(Clone) pos=(-0.625, 0.75, 0)", "Picture(Clone) pos=(0.625, 0.75, 0)", "Picture(Clone) pos=(1.875, 0.75, 0)",
            "Picture(Clone) pos=(-1.25, -0.75, 0)", "Picture(Clone) pos=(0, -0.75, 0)", "Picture(Clone) pos=(1.25, -0.75, 0)");
        Assert.DoesNotContain("message=", output);
        Assert.EndsWith(",load,pic,start.txt\n", Data());
    }

    [Fact]
    public void A_missing_folder_or_list_file_shows_its_message()
    {
        Pic("a.png, a.wav\n");
        Assert.Contains("message=フォルダ（nothing）が見つかりません。", Run("nothing", "wait 0.1", "show"));
        string output = Run("pic none", "wait 0.1", "show");
        // The missing list path is printed with a backslash.
        Assert.Contains("message=ファイル（pic\\none.txt）が見つかりません。", output);
        Assert.DoesNotContain("Picture(Clone)", output);
    }

    [Fact]
    public void Gaze_held_past_threshold1_chooses_the_picture_then_wait_next_blocks_the_next_choice()
    {
        Pic("りんご.png, a.wav\nb.png, b.wav\n", sjis);
        // The gaze stays on picture 0 throughout; the first show sees it chosen, enlarged to 1.4
        // and brought forward to z -0.01, and the second sees it shrinking to 1.16. A single
        // "play" shows that the gaze held for 1.2 more seconds did not choose again.
        string output = Run("", "gaze 0", "wait 1.7", "show", "wait 1.2", "show");
        InOrder(output, "play a.wav", "GazeFocus!", "Picture(Clone) pos=(-0.625, 0, -0.01) scale=(1.4, 1.4, 1) picture=りんご.png",
            "Picture(Clone) pos=(-0.625, 0, -0.008) scale=(1.16, 1.16, 1) picture=りんご.png");
        Assert.Equal(1, Count(output, "play"));
        Assert.Contains(",select,りんご.png,a.wav\n", Data());
    }

    [Fact]
    public void A_click_chooses_the_picture()
    {
        Pic("a.png, a.wav\nb.png, b.wav\n");
        // Waiting 1.1 s first passes the fade-in; "click 1" is the second picture in list order,
        // b.png.
        string output = Run("", "wait 1.1", "click 1", "wait 0.6", "show");
        InOrder(output, "OnPointerDown() called.", "play b.wav", "Picture(Clone) pos=(0.625, 0, -0.01) scale=(1.4, 1.4, 1) picture=b.png");
        Assert.EndsWith(",select,b.png,b.wav\n", Data());
    }

    [Fact]
    public void A_picture_with_a_txt_list_opens_that_list()
    {
        Pic("a.png, a.wav\nb.png, second.txt\n", null, "second.txt", "b.png, b.wav\n");
        string output = Run("", "wait 1.1", "click 1", "wait 0.6", "show");
        Assert.Contains("Picture(Clone) pos=(0, 0, 0) scale=(1, 1, 1) picture=b.png", output);
        // The new list has one picture, which is laid out alone at the centre.
        Assert.Equal(1, Count(output, "Picture(Clone)"));
        Assert.EndsWith(",load,pic,second.txt\n", Data());
    }

    [Fact]
    public void Nothing_is_chosen_during_the_fade_in()
    {
        Pic("a.png, a.wav\n");
        string output = Run("", "gaze 0", "wait 0.5", "show", "wait 0.46", "show");
        // The fade's alpha is 0.5 after 0.5 s and 0.04 after 0.96 s; no sound plays while it
        // lasts, even with the gaze held.
        InOrder(output, "Fade pos=(0, 0, 0) scale=(1, 1, 1) fade=0.5", "Fade pos=(0, 0, 0) scale=(1, 1, 1) fade=0.04");
        Assert.DoesNotContain("play", output);
    }

    [Fact]
    public void The_highlight_turns_opaque_under_gaze_and_transparent_without()
    {
        Pic("a.png, a.wav\nb.png, b.wav\n");
        string output = Run("", "gaze 1", "wait 0.5", "show", "gaze", "wait 0.5", "show");
        string[] alphas = output.Split('\n').Where(l => l.StartsWith("Highlight")).Select(l => l.Substring(l.IndexOf("alpha=") + 6)).ToArray();
        // Each show prints two Highlight lines: alphas[0] and alphas[1] are pictures 0 and 1 under
        // gaze 1, and alphas[3] is picture 1 half a second after "gaze" cleared it.
        Assert.Equal("0", alphas[0]);
        Assert.True(float.Parse(alphas[1], System.Globalization.CultureInfo.InvariantCulture) > 0.9f);
        Assert.True(float.Parse(alphas[3], System.Globalization.CultureInfo.InvariantCulture) < 0.1f);
    }

    [Fact]
    public void Settings_show_clamp_and_move_the_focus_then_Enter_returns_with_the_new_list()
    {
        Pic("a.png, a.wav\n", null, "list.txt", "b.png, b.wav\n");
        string output = Run("", "key Escape", "wait 0.1", "show",
            "type threshold1 7", "type threshold1 abc", "type file list",
            "key Tab", "wait 0.1", "show", "key Tab LeftShift", "wait 0.1", "key Tab LeftShift", "wait 0.1", "show",
            "key Return", "wait 0.1", "show", "key Escape", "wait 0.1", "show", "key R LeftAlt", "wait 0.1", "show");
        // Expected in turn: the first field focused on opening, the error that "abc" throws, Tab
        // moving the focus to file, and two Shift+Tab steps wrapping from folder to wait_next.
        // Return reopens the board with list.txt, so b.png shows. Escape shows the saved
        // threshold1 of 5 (7 was clamped), and Alt+R then shows 0.5 again.
        InOrder(output, "folder pos=(0, 0, 0) scale=(1, 1, 1) text=pic (focused)", "file pos=(0, 0, 0) scale=(1, 1, 1) text=start.txt\n", "threshold1 pos=(0, 0, 0) scale=(1, 1, 1) text=0.5",
            "FormatException", "file pos=(0, 0, 0) scale=(1, 1, 1) text=list (focused)", "wait_next pos=(0, 0, 0) scale=(1, 1, 1) text=1 (focused)",
            "picture=b.png", "file pos=(0, 0, 0) scale=(1, 1, 1) text=list.txt", "threshold1 pos=(0, 0, 0) scale=(1, 1, 1) text=5\n",
            "threshold1 pos=(0, 0, 0) scale=(1, 1, 1) text=0.5");
    }

    [Fact]
    public void Escape_on_the_settings_saves_them_and_quits_and_the_next_start_reads_them()
    {
        Pic("a.png, a.wav\n");
        string output = Run("", "key Escape", "wait 0.1", "type zoom2 1.8", "key Escape", "wait 0.1", "show");
        // Nothing is shown after the second Escape, because the program has quit before "show".
        Assert.DoesNotContain("zoom2 pos", output);
        Assert.Contains("zoom2 = 1.8", File.ReadAllText(dir + "/data/_param.txt"));
        Assert.Contains("zoom2 pos=(0, 0, 0) scale=(1, 1, 1) text=1.8", Run("", "key Escape", "wait 0.1", "show"));
    }

    [Fact]
    public void Axes_move_the_camera_rig_and_R_keeps_only_its_yaw()
    {
        Pic("a.png, a.wav\n");
        string output = Run("", "axis AxisY 1", "axis Axis4 2", "axis Axis5 3", "wait 1", "show", "key R", "wait 0.02", "show");
        // A second at axis values 1, 2 and 3 moves the rig to (2, 3, 1); R keeps y and w and
        // zeroes x and z, without renormalising.
        InOrder(output, "CameraRig pos=(2, 3, 1) scale=(1, 1, 1) rotation=(0.2, 0.3, 0.1, 0.927)", "rotation=(0, 0.3, 0, 0.927)");
    }

    [Fact]
    public void The_log_holds_the_start_the_list_and_the_end()
    {
        Pic("a.png, a.wav\n");
        Run("", "key Escape", "wait 0.1", "key Escape", "wait 0.1");
        // The log's Path line is the working folder followed by "/".
        InOrder(File.ReadAllText(dir + "/log.txt", sjis), "*** start ***\n", "Path = " + dir + "/\n", "a.png, a.wav\n", "*** end ***\n");
    }
}
