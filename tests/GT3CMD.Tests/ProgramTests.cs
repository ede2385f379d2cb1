/*
 * Tests for the command-line tool: they call ArgPaser directly or run the program's entry point
 * in-process with a space-split string, then check the returned code and the files it writes. The
 * constructor rebuilds a work folder before each test, makes it the current directory and points
 * GT3_PRINTERS at its printers subfolder. Printing to lp1 leaves printers/lp1/1.arp, which later
 * runs send or extract. Every test shares the process-wide current directory and environment
 * variable, which is a second reason the runs must not overlap.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using Xunit;

// ArgPaser keeps one static table, so the program's runs must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    /// <summary>
    /// Each test runs in a new folder holding Option.xml, a one-inch design.png at 96 dpi (its
    /// left half red, its right half transparent) and the installed printers lp1 and lp2.
    /// </summary>
    public ProgramTests()
    {
        string work = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work");
        // Deleting recursively keeps files such as job.arp or data.xml from an earlier test out of
        // the next one.
        if (Directory.Exists(work)) Directory.Delete(work, true);
        Directory.CreateDirectory(Path.Combine(work, "printers", "lp1"));
        Directory.CreateDirectory(Path.Combine(work, "printers", "lp2"));
        // Option.xml must be copied next to the test assembly at build time.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Option.xml"), Path.Combine(work, "Option.xml"));
        // Relative paths in the arguments and in GT3_PRINTERS resolve against this folder.
        Directory.SetCurrentDirectory(work);
        Environment.SetEnvironmentVariable("GT3_PRINTERS", "printers");

        // A new 32bppArgb bitmap starts fully transparent, so only the 48 left columns painted red
        // become opaque.
        using (Bitmap design = new Bitmap(96, 96, PixelFormat.Format32bppArgb))
        {
            using (Graphics g = Graphics.FromImage(design))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 48, 96);
            }
            design.Save("design.png", ImageFormat.Png);
        }
    }

    static int Run(string args)
    {
        // Split(' ') means no single argument can contain a space.
        return (int)typeof(ArgPaser).Assembly.EntryPoint.Invoke(null, new object[] { args.Split(' ') });
    }

    [Fact]
    public void ParseSetsSwitchesAndBareValue()
    {
        ArgPaser paser = new ArgPaser("-", "P", "W");
        // The bare "print" fills "-", P takes the value after it, and W, given no value, is stored
        // as "-".
        Assert.Equal(3, paser.Parse("print", "-P", "lp1", "-W"));
        Assert.Equal("print", paser["-"]);
        Assert.Equal("lp1", paser["P"]);
        Assert.Equal("-", paser["W"]);
    }

    [Theory]
    [InlineData("print", -1)]
    [InlineData("-Q", -2)]
    [InlineData("-Q v", -3)]
    public void ParseRejectsUndefinedNames(string args, int expected)
    {
        // Per the data, -1 is a bare value with no "-" name, -2 is an undefined switch and -3 is
        // an undefined switch followed by a value.
        Assert.Equal(expected, new ArgPaser("P").Parse(args.Split(' ')));
    }

    /// <summary>
    /// -30xx codes come from the command itself, -31xx from print, -33xx from send and -35xx from
    /// extract.
    /// </summary>
    [Theory]
    [InlineData("copy -A job.arp", -3001)]
    [InlineData("print -Z", -3002)]
    [InlineData("print -X none.xml -I design.png -A job.arp -L 00000000 -R 1000", -3101)]
    [InlineData("print -X Option.xml -I design.png -L 00000000 -R 1000", -3103)]
    [InlineData("print -X Option.xml -I design.png -A job.arp -L 0000 -R 1000", -3107)]
    [InlineData("print -X Option.xml -I design.png -A job.arp -L 00000000", -3108)]
    [InlineData("send -P lp2 -A job.arp -C note", -3301)]
    [InlineData("send -A job.arp", -3302)]
    [InlineData("extract -A job.arp -P lp1 -I out.png", -3501)]
    [InlineData("extract -A job.arp", -3503)]
    [InlineData("extract -A job.arp -I out.png -S 0100", -3504)]
    public void ParameterErrorsReturnTheirCode(string args, int expected)
    {
        Assert.Equal(expected, Run(args));
    }

    [Fact]
    public void PrintToFileThenExtract()
    {
        // Ten kana of three bytes each fill the 30 bytes that the comment keeps.
        Assert.Equal(0, Run("print -X Option.xml -I design.png -A job.arp -L 02540508 -R 1000 -C あいうえおかきくけこさしす"));
        Assert.Equal(0, Run("extract -A job.arp -X data.xml -I preview.png"));

        GTDATA data;
        using (StreamReader reader = new StreamReader("data.xml"))
        {
            data = (GTDATA)new XmlSerializer(typeof(GTDATA)).Deserialize(reader);
        }
        // The job name is the image's file name without its folder.
        Assert.Equal("design.png", data.szJobName);
        Assert.Equal("あいうえおかきくけこ", data.szJobComment);
        Assert.Equal(0, data.byResolution);
        Assert.Equal("7x8", data.szPlatenSize);

        // 150 dpi: the design is 150 pixels square at (150, 300), Option.xml prints it in two layers.
        using (Bitmap preview = new Bitmap("preview.png"))
        {
            // 1050 by 1200 is 7 by 8 inches at 150 dpi, matching the platen size. The red half
            // spans x 150 to 224.
            Assert.Equal(new Size(1050, 1200), preview.Size);
            Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(160, 310).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), preview.GetPixel(220, 440).ToArgb());
            Assert.Equal(0, preview.GetPixel(240, 310).A);
            Assert.Equal(Color.White.ToArgb(), preview.GetPixel(140, 310).ToArgb());
            Assert.Equal(0, preview.GetPixel(160, 290).A);
        }

        // The preview that ExtractData hands back keeps its pixels after the image it was read
        // from is collected and its memory taken again.
        object[] extract = { "job.arp", new GTDATA(0), null };
        // Reflection writes the out bitmap back into slot 2 of the array.
        typeof(ArgPaser).Assembly.GetType("GTApi").GetMethod("ExtractData").Invoke(null, extract);
        // Collecting and finalizing frees the image the preview was read from. The blue bitmap of
        // the same size may then take that memory, so a preview sharing it would read blue.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        using (Bitmap reuse = new Bitmap(1050, 1200))
        using (Graphics g = Graphics.FromImage(reuse))
        {
            g.Clear(Color.Blue);
        }
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)extract[2]).GetPixel(160, 310).ToArgb());
    }

    [Fact]
    public void MalformedOptionsFileReturns3201AndIsReleased()
    {
        // The unclosed root element makes deserialization fail.
        File.WriteAllText("bad.xml", "<GTOPTION>");
        Assert.Equal(-3201, Run("print -X bad.xml -I design.png -A job.arp -L 00000000 -R 1000"));
        // Mono refuses to write a file that is still open for reading.
        File.WriteAllText("bad.xml", "<GTOPTION/>");
    }

    [Fact]
    public void PrintToPrinterThenSendAndExtract()
    {
        // -S gives the size directly, so no -R is needed.
        Assert.Equal(0, Run("print -X Option.xml -I design.png -P lp1 -L 00000000 -S 01000100"));
        Assert.Equal(0, Run("send -P lp2 -A printers/lp1/1.arp"));
        Assert.Equal(0, Run("extract -A printers/lp2/1.arp -I small.png -S 02000200"));

        using (Bitmap preview = new Bitmap("small.png"))
        {
            // 175 by 200 is one sixth of the full 1050 by 1200 preview in each direction.
            Assert.Equal(new Size(175, 200), preview.Size);
        }
    }

    [Theory]
    [InlineData("print -X Option.xml -I design.png -P lp3 -L 00000000 -R 1000", -1)]
    [InlineData("send -P lp2 -A design.png", -2)]
    [InlineData("extract -A design.png -I out.png", -2)]
    public void PrinterLibraryErrorsReturnTheirCode(string args, int expected)
    {
        // Per the data, lp3 is not an installed printer (-1), and design.png is not a job file
        // (-2).
        Assert.Equal(expected, Run(args));
    }
}
