/*
 * Declares the byte-packed structures and P/Invoke entry points used to talk to a native printing
 * library, and wraps some of those calls so that failures come back as negative codes instead of
 * exceptions. GTOPTION carries job settings into the check, open and print calls, while GTDATA is
 * filled by the native side when a file is read through ExtractData. OpenPrinter writes a handle
 * through its ref argument, and ConfigOption, the Process calls and ClosePrinter each take an
 * IntPtr handle. The print wrappers turn a .NET Rectangle into inclusive edge coordinates, and a
 * managed Bitmap into a GDI handle, before calling across.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Pack=1 removes all padding, so the field order and sizes must match the native structure byte
/// for byte; with no CharSet given, each ByValTStr string is laid out inline as a fixed array of
/// SizeConst ANSI characters.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=1)]
[Serializable()]
public struct GTDATA
{
    /// <summary>
    /// These lengths are the SizeConst values of the inline strings here and in GTOPTION; ByValTStr
    /// keeps the terminating null inside that count, so a longer string is cut to one character
    /// fewer.
    /// </summary>
    public const int FileNameLen = 260;
    public const int JobNameLen = 64;
    public const int JobCommentLen = 31;
    public const int PlatenSizeLen = 8;
    public const int DateTimeLen = 20;

    public byte byMachineMode;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DateTimeLen)]
    public string szDateTime;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JobCommentLen)]
    public string szJobComment;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JobNameLen)]
    public string szJobName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PlatenSizeLen)]
    public string szPlatenSize;
    public byte byResolution;
    public byte byInk;
    public byte byInkVolume;
    public byte byHighlight;
    public byte byMask;
    public byte byTime;
    public int iWhiteness;
    /// <summary>
    /// UnmanagedType.Bool marshals each of these flags as a four-byte integer, and the packed
    /// layout counts four bytes for it.
    /// </summary>
    [MarshalAs(UnmanagedType.Bool)]
    public bool bBlackInk;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bCMYGray;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bMultiple;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bTransColor;
    public int colorTrans;
    public byte byTolerance;
    public byte byChoke;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bPause;
    public byte bySaturation;
    public byte byBrightness;
    public byte byContrast;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bUniPrint;
    public int iInkColor;
    public int iInkWhite;
    public int iCopies;

    /// <summary>
    /// The argument is unused; the constructor exists so callers get an instance whose strings are
    /// empty rather than null, with every number zero and every flag false.
    /// </summary>
    public GTDATA(int dummy)
    {
        byMachineMode = 0;
        szDateTime = 
        szJobComment = String.Empty;
        szJobName = 
        szPlatenSize = String.Empty;
        byResolution = 0;
        byInk = 0;
        byInkVolume = 0;
        byHighlight = 0;
        byMask = 0;
        byTime = 0;
        iWhiteness = 0;
        bBlackInk = false;
        bCMYGray = false;
        bMultiple = false;
        bTransColor = false;
        colorTrans = 0;
        byTolerance = 0;
        byChoke = 0;
        bPause = false;
        bySaturation = 0;
        byBrightness = 0;
        byContrast = 0;
        bUniPrint = false;
        iInkColor = 0;
        iInkWhite = 0;
        iCopies = 0;
    }
}

/// <summary>
/// Print settings handed to the native side by value, with the same packing and string rules as
/// GTDATA. byPlatenSize: 0 14x16, 1 10x12, 2 7x8, 3 16x18 inches. byResolution: 0 600 dpi, else
/// 1200. byInk: 0 one layer, else an alpha layer and a colour layer. byTransLayer: 0 one layer,
/// 1 the alpha layer, 2 the colour layer over the alpha layer in szTransFile.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=1)]
[Serializable()]
public struct GTOPTION
{
    public byte byPlatenSize;
    public byte byResolution;
    public byte byInk;
    public byte byTransLayer;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GTDATA.JobNameLen)]
    public string szJobName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GTDATA.JobCommentLen)]
    public string szJobComment;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GTDATA.FileNameLen)]
    public string szFileName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GTDATA.FileNameLen)]
    public string szTransFile;

    /// <summary>
    /// As with GTDATA, the argument is unused; the constructor only sets every string to empty and
    /// every byte to zero.
    /// </summary>
    public GTOPTION(int dummy)
    {
        byPlatenSize = 0;
        byResolution = 0;
        byInk = 0;
        byTransLayer = 0;
        szJobName = 
        szJobComment = String.Empty;
        szFileName = 
        szTransFile = String.Empty;
    }
}

/// <summary>
/// Imports without a CharSet marshal their strings as ANSI, while OpenPrinter, the Print calls and
/// ExtractData pass theirs as Unicode.
/// </summary>
class GTApi
{
    /// <summary>
    /// The native enumeration calls this with one item string at a time, and the returned bool goes
    /// back to the native side.
    /// </summary>
    public delegate bool EnumDelegate(
        [MarshalAs(UnmanagedType.LPTStr)] string szItem);       //1行プリンタ名文字列
    //-エラーコード----------------------------------------------------
    [DllImport("GT3Api.dll", EntryPoint = "GT3CheckStatus")]
    static extern int _CheckStatus();
    //-プリンタ関連----------------------------------------------------
    [DllImport("GT3Api.dll", EntryPoint = "GT3EnumFonts")]
    public static extern int EnumFonts(EnumDelegate EnumFontProc);
    [DllImport("GT3Api.dll", EntryPoint = "GT3EnumPrinters")]
    public static extern int EnumPrinters(EnumDelegate EnumPrinterProc );
    /// <summary>
    /// Option is passed by reference so the native side can write settings back into the caller's
    /// GTOPTION; CheckOption and OpenPrinter receive a copy by value.
    /// </summary>
    [DllImport("GT3Api.dll", EntryPoint = "GT3ConfigOption")]
    public static extern int ConfigOption(IntPtr hHandle, ref GTOPTION Option);
    [DllImport("GT3Api.dll", EntryPoint = "GT3CheckOption")]
    public static extern int CheckOption(GTOPTION Option);
    /// <summary>
    /// The native call writes a handle into hHandle through the ref argument.
    /// </summary>
    [DllImport("GT3Api.dll", EntryPoint = "GT3OpenPrinter", CharSet = CharSet.Unicode)]
    public static extern int OpenPrinter(ref IntPtr hHandle, string szPrinter, GTOPTION Option);
    [DllImport("GT3Api.dll", EntryPoint = "GT3ClosePrinter")]
    public static extern int ClosePrinter(IntPtr hHandle);
    //-印刷関連--------------------------------------------------------
    [DllImport("GT3Api.dll", EntryPoint = "GT3ProcessImage")]
    public static extern int ProcessImage(IntPtr hHandle, Size szBits,
                                byte[] pBits, int iY);
    [DllImport("GT3Api.dll", EntryPoint = "GT3ProcessImage_RGBA")]
    public static extern int ProcessImage_RGBA(IntPtr hHandle, Size szBits,
                                byte[] pBits, int iY);
    [DllImport("GT3Api.dll", EntryPoint = "GT3ProcessBitmap")]
    public static extern int ProcessBitmap(IntPtr hHandle, IntPtr hBitmap, int iY);
    /// <summary>
    /// Rectangle marshals by value as four ints in the order X, Y, Width, Height; the public
    /// wrappers below put edge coordinates in the last two.
    /// </summary>
    [DllImport("GT3Api.dll", EntryPoint = "GT3PrintBitmap", CharSet = CharSet.Unicode)]
    static extern int _PrintBitmap(
        string szPrinter, GTOPTION Option, Rectangle rcImage, IntPtr hBitmap);
    [DllImport("GT3Api.dll", EntryPoint = "GT3PrintFile", CharSet = CharSet.Unicode)]
    static extern int _PrintFile(
        string szPrinter, GTOPTION Option, Rectangle rcImage, string szFile, bool bWhite);
    [DllImport("GT3Api.dll", EntryPoint = "GT3PrintData", CharSet = CharSet.Unicode)]
    public static extern int PrintData(string szPrinter, string szArpFile);
    //-アルプファイル操作関連------------------------------------------
    [DllImport("GT3Api.dll", EntryPoint = "GT3ExtractData", CharSet = CharSet.Unicode)]
    static extern int _ExtractData(
        string ArpFile, ref GTDATA Data, ref IntPtr hBitmap);

    /// <summary>
    /// Frees the GDI bitmap handles made by GetHbitmap in PrintBitmap and returned by the native
    /// call in ExtractData.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    static extern bool DeleteObject(IntPtr hObject);

    //-------------------------------------------------------------------------------
    //
    //  エクスポート関数
    //
    //-------------------------------------------------------------------------------
    public static int CheckStatus()
    {
        // Any exception from the import, such as the library or entry point failing to load, is
        // reported as -2001 instead of being thrown.
        try
        {
            return _CheckStatus();
        }
        catch
        {
            return -2001;
        }
    }
    public static int PrintBitmap(string szPrinter, GTOPTION Option, Rectangle rcImage, Bitmap bitmap)
    {
        // Turns Width and Height into inclusive right and bottom coordinates: X 10 and Width 100
        // give 10 + 100 - 1 = 109, the index of the last column.
        rcImage.Width += rcImage.X - 1;
        rcImage.Height += rcImage.Y - 1;

        try
        {
            // GetHbitmap creates a separate GDI bitmap owned by this code, so it is deleted as
            // soon as the native call returns.
            IntPtr hBitmap = bitmap.GetHbitmap();
            int res = _PrintBitmap(szPrinter, Option, rcImage, hBitmap);
            DeleteObject( hBitmap );
            return res;
        }
        catch
        {
            // Any exception, from the bitmap conversion or from the native call, becomes -1999.
            return -1999;
        }
    }
    public static int PrintFile(string szPrinter, GTOPTION Option, Rectangle rcImage, string szFile)
    {
        return PrintFile(szPrinter, Option, rcImage, szFile, false);
    }
    public static int PrintFile(string szPrinter, GTOPTION Option, Rectangle rcImage, string szFile, bool bWhite)
    {
        // Same inclusive-edge conversion as PrintBitmap; rcImage is a copy of the caller's struct,
        // so the caller's rectangle is unchanged.
        rcImage.Width += rcImage.X - 1;
        rcImage.Height += rcImage.Y - 1;

        try
        {
            return _PrintFile(szPrinter, Option, rcImage, szFile, bWhite);
        }
        catch
        {
            return -1999;
        }
    }
    /// <summary>
    /// Reads the file into Data and, when the native call hands back a bitmap handle, replaces
    /// bitmap with a managed 32-bit ARGB copy; with no handle, bitmap is left as passed. The native
    /// result code is returned either way, and exceptions from the import are not caught here.
    /// </summary>
    public static int ExtractData(string ArpFile, ref GTDATA Data, ref Bitmap bitmap)
    {
        IntPtr hBitmap = IntPtr.Zero;
        int nRes = _ExtractData(ArpFile, ref Data, ref hBitmap);
        if (hBitmap != IntPtr.Zero)
        {
            // FromHbitmap copies the GDI bitmap, so the handle can be deleted further down while
            // the managed bitmaps live on.
            Bitmap img = Image.FromHbitmap(hBitmap);
            Rectangle rect = new Rectangle(Point.Empty, img.Size);

            // Locks img's pixels in their own format so that Scan0 and Stride describe its buffer
            // for the wrapper below.
            BitmapData bmData = img.LockBits(rect, ImageLockMode.ReadOnly, img.PixelFormat);
            // Wrapping the locked pixels as Format32bppArgb keeps the alpha bytes that
            // Image.FromHbitmap does not treat as alpha. The clone owns its pixels, so it
            // outlives img.
            using (Bitmap wrapped = new Bitmap(
                bmData.Width, bmData.Height, bmData.Stride,
                PixelFormat.Format32bppArgb,
                bmData.Scan0))
            {
                bitmap = wrapped.Clone(rect, PixelFormat.Format32bppArgb);
            }
            // Unlocking and disposing img must come after the using block, because wrapped reads
            // img's locked buffer through Scan0 until Clone has copied it.
            img.UnlockBits(bmData);
            img.Dispose();

            DeleteObject( hBitmap );

            // This changes only the reported DPI, not the pixel dimensions.
            bitmap.SetResolution(150, 150);
        }
        return nRes;
    }

}
