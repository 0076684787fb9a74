/*
 * Checks GameSystem.GetCode, which picks a Japanese or Unicode encoding from raw bytes or gives
 * null, ConvertEncoding on plain ASCII, and Condition.load_param reading data/_param.txt. The
 * settings test works in a temporary folder made current for the call and restores the old one
 * afterwards.
 */
using System.IO;
using System.Text;
using Xunit;

/// <summary>The encoding and settings rules, run in-process; Condition's statics and the working folder are shared, so these run one at a time.</summary>
public class Rules
{
    /// <summary>
    /// The code pages 932, 51932 and 50220 are not available on .NET without this provider, and
    /// GetEncoding throws for them.
    /// </summary>
    static Rules() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    [Fact]
    public void GetCode_tells_each_list_encoding_and_gives_null_for_binary_or_a_tie()
    {
        string text = "りんご.png, a.wav";
        Assert.Equal(Encoding.ASCII, GameSystem.GetCode(Encoding.ASCII.GetBytes("a.png, a.wav")));
        Assert.Equal(Encoding.UTF8, GameSystem.GetCode(Encoding.UTF8.GetBytes(text)));
        Assert.Equal(932, GameSystem.GetCode(Encoding.GetEncoding(932).GetBytes(text)).CodePage);
        Assert.Equal(51932, GameSystem.GetCode(Encoding.GetEncoding(51932).GetBytes(text)).CodePage);
        Assert.Equal(50220, GameSystem.GetCode(Encoding.GetEncoding(50220).GetBytes(text)).CodePage);
        Assert.Equal(Encoding.Unicode, GameSystem.GetCode(Encoding.Unicode.GetBytes(text)));
        // The control byte 0x01 marks the input as binary, so no encoding is chosen.
        Assert.Null(GameSystem.GetCode(new byte[] { 0x41, 0x01, 0x42 }));
        // EUC-JP and UTF-8 both score 2, Shift_JIS 0.
        Assert.Null(GameSystem.GetCode(new byte[] { 0xC3, 0xA9 }));
    }

    [Fact]
    public void ConvertEncoding_keeps_ascii_text()
    {
        Assert.Equal("a.png", GameSystem.ConvertEncoding("a.png", Encoding.GetEncoding(932)));
    }

    [Fact]
    public void Load_param_ignores_lines_without_equals_and_unknown_keys()
    {
        string before = Directory.GetCurrentDirectory();
        string dir = Directory.CreateTempSubdirectory("board").FullName;
        Directory.SetCurrentDirectory(dir);
        try
        {
            Directory.CreateDirectory("data");
            File.WriteAllText("data/_param.txt", "threshold1 = 2\nno value here\ncolour = 3\nzoom2 = 1.8\n");
            // Set beforehand, so that the file, which has no zoom1 line, proves that a missing key
            // keeps its old value.
            Condition.zoom1 = 1.2f;
            Condition.load_param();
            Assert.Equal(2f, Condition.threshold1);
            Assert.Equal(1.8f, Condition.zoom2);
            Assert.Equal(1.2f, Condition.zoom1);
        }
        finally
        {
            // Restored before the delete, so the folder being removed is no longer the current
            // one.
            Directory.SetCurrentDirectory(before);
            Directory.Delete(dir, true);
        }
    }
}
