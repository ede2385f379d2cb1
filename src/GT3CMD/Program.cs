/*
 * Runs a command-line tool in one of three modes chosen by the "-" argument: print, send or
 * extract. Main parses the arguments, CheckParam validates the options for the mode, and Execute
 * dispatches to it; each stage runs only if the one before returned a non-negative value, and the
 * last result becomes the exit code. Print loads a GTOPTION from the X XML file, converts the I
 * PNG image with a color matrix, and hands it to GTApi in 600-row bands through PrintImage. Alpha
 * images print as two layers when byInk is nonzero. Send passes an existing file to
 * GTApi.PrintData, and extract writes a file's settings to XML and its image to PNG.
 */
using System;
using System.Text;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace GT3CMD
{
    class Program
    {
        static int Main(string[] args)
        {
            //ArgPaserの定義
            ArgPaser paser = new ArgPaser(new string[] {
			"-","X","I","A","P","L","S","R","W","C"
			});
            //パラメータチェック
            int ret = paser.Parse(args);
            if (ret < 0)
            {
                // Parser failures are shifted into this class's range, so a Parse result of -1
                // becomes -3001.
                ret -= 3000;
            }
            //パラメータの動作モードチェックし対象モードに合わなければエラー
            if (ret >= 0) ret = CheckParam(paser);
            //パラメータ内容を確認しエラーがあったら戻る
            if (ret >= 0) ret = Execute(paser);
            //0以下の場合はエラーコードが入っているか、印刷完了通知コードが入っている
            return ret;
        }

        #region パラメータチェック

        //パラメータの動作モードチェック
        //モードに合わないならエラー
        static int CheckParam(ArgPaser paser)
        {
            // Mode names are compared case-insensitively, and an unknown mode gives -3001. Execute
            // repeats this switch, so a new mode must be added to both.
            switch (paser["-"].ToUpper())
            {
                case "PRINT":
                    return CheckParamPrint(paser);
                case "SEND":
                    return CheckParamSend(paser);
                case "EXTRACT":
                    return CheckParamExtract(paser);
                default:
                    return -3001;
            }
        }

        //印刷モードのパラメータチェック
        static int CheckParamPrint(ArgPaser paser)
        {
            //Xがファイル存在チェック
            if (!File.Exists(paser["X"])) return -3101;
            //Iがファイル存在チェック
            if (!File.Exists(paser["I"])) return -3102;
            //PとAの両立不可チェック
            if ((paser.IsNull("P") && paser.IsNull("A")) || (!paser.IsNull("P") && !paser.IsNull("A"))) return -3103;
            //Pがプリンタ選択
            if (paser["P"] == "-") return -3104;
            //Aがファイル出力
            if (paser["A"] == "-") return -3105;
            if (!paser.IsNull("A"))
            {
                //出力ファイル名の書き込みチェック
                try
                {
                    // File.Create makes or truncates the output file only to prove it can be
                    // written; any exception becomes -3106.
                    FileStream fs = File.Create(paser.PathValue("A"));
                    fs.Close();
                }
                catch
                {
                    return -3106;
                }
                // P must be absent at this point, so file output gets a fixed printer name in its
                // place.
                paser["P"] = "Brother GT-3 FileOutput";
            }
            //L必須　8桁数字ではければエラー
            if (paser["L"].Length != 8 || !paser.IsInteger("L"))
            {
                return -3107;
            }
            //SとRの両立不可チェック
            if ((paser.IsEmpty("S") && paser.IsEmpty("R")) || (!paser.IsEmpty("S") && !paser.IsEmpty("R"))) return -3108;
            // L holds two 4-digit fields (X then Y), and S holds width then height the same way; R
            // is one 4-digit ratio. Exactly one of S and R must be given.
            if (paser["S"] != "")
            {
                if (paser["S"].Length != 8 || !paser.IsInteger("S"))
                {
                    return -3109;
                }
            }
            if (paser["R"] != "")
            {
                if (paser["R"].Length != 4 || !paser.IsInteger("R"))
                {
                    return -3110;
                }
            }
            //Wチェック
            if (!paser.IsBoolean("W")) return -3111;
            // W must parse as a boolean. ExecutePrint calls int.Parse on these substrings without
            // guards and relies on the format checks above.
            return 0;
        }

        //Sendモードのパラメータチェック
        static int CheckParamSend(ArgPaser paser)
        {
            // Send takes only the printer P and the file A; any image, layout or comment option is
            // rejected with -3301.
            if(!paser.IsNull("X")||!paser.IsNull("I")||!paser.IsNull("L")||
                !paser.IsNull("S")||!paser.IsNull("R")||!paser.IsNull("W")||
                !paser.IsNull("C"))
            {
                return -3301;
            }
            if (paser.IsEmpty("P")) return -3302;
            if(paser.IsEmpty("A")) return -3303;
            return 0;
        }

        //Extractモードのパラメータチェック
        static int CheckParamExtract(ArgPaser paser)
        {
            // Extract reads file A and writes its settings to X, its image to I, or both; printer
            // and layout options are rejected. S is checked only when an image is written, because
            // it sets that image's size.
            if(!paser.IsNull("P")||!paser.IsNull("L")||!paser.IsNull("R")||
                !paser.IsNull("W")||!paser.IsNull("C"))
            {
                return -3501;
            }
            if(paser.IsEmpty("A")) return -3502;
            if(paser.IsEmpty("X")&&paser.IsEmpty("I")) return -3503;
            if (!paser.IsEmpty("I") && !paser.IsNull("S"))
            {
                if(paser["S"].Length != 8 || !paser.IsInteger("S"))
                {
                    return -3504;
                }
            }
            return 0;
        }
        #endregion

        #region 印刷モード
        //動作モードごとのメイン処理
        static int Execute(ArgPaser paser)
        {
            // Runs only after CheckParam has succeeded for the same mode, so the mode's options
            // are already known to be well-formed.
            switch (paser["-"].ToUpper())
            {
                case "PRINT":
                    return ExecutePrint(paser);
                case "SEND":
                    return ExecuteSend(paser);
                case "EXTRACT":
                    return ExecuteExtract(paser);
                default:
                    return -3001;
            }
        }

        //Print機能
        static int ExecutePrint(ArgPaser paser)
        {
            //プリンタ型番
            string szPrinter = paser["P"];
            //機能設定ファイルのパス
            string szFunction = paser.PathValue("X");
            //プリンタ情報を保存する変数を用意
            GTOPTION Option = new GTOPTION(0);
            // LoadXML fills Option from the X file, and a false result ends the run with -3201.
            // Later steps read printer settings from Option and overwrite some of its fields for
            // this job.
            if (!Utility.LoadXML<GTOPTION>(szFunction, ref Option))
            {
                return -3201;
            }
            //出力ファイルパスを変更
            if (!paser.IsEmpty("A"))
            {
                Option.szFileName = paser.PathValue("A");
            }
            //分解能を指定
            int resolution = Option.byResolution == 0 ? 600 : 1200;

            //印刷画像を指定
            szFunction = paser.PathValue("I");
            // The job name is the image file name without its directory.
            Option.szJobName = Path.GetFileName(szFunction);
            //位置情報
            Rectangle rcImage = new Rectangle();
            // L values are in 0.1 mm (254 to the inch) and become device pixels by integer
            // division: L 01000050 at 600 dpi gives X = 60000/254 = 236 and Y = 30000/254 = 118.
            rcImage.X = resolution * int.Parse(paser["L"].Substring(0, 4)) / 254;
            rcImage.Y = resolution * int.Parse(paser["L"].Substring(4, 4)) / 254;

            //S,Rチェック
            if (!paser.IsEmpty("S"))
            {
                // S converts the same way, so 08001000 at 1200 dpi gives a box of 3779 by 4724
                // pixels.
                rcImage.Width = resolution * int.Parse(paser["S"].Substring(0, 4)) / 254;
                rcImage.Height = resolution * int.Parse(paser["S"].Substring(4, 4)) / 254;
            }
            else
            {
                try
                {
                    //0.1%単位なので1000で割って倍率の値にする
                    double ratio = int.Parse(paser["R"]) / 1000.0;
                    //そのままのサイズでは倍率が100%と同じに成るので
                    //画像を評価して大きさを確定する
                    Image img = Image.FromFile(szFunction);
                    // The box is the image's physical size times the ratio, in device pixels: a
                    // 300-pixel-wide image at 150 dpi with R 0500 at 600 dpi gives 600 × 0.5 × 300
                    // / 150 = 600 pixels. A parse or load failure returns -3202.
                    rcImage.Width = (int)(resolution * ratio * img.Width / img.HorizontalResolution);
                    rcImage.Height = (int)(resolution * ratio * img.Height / img.VerticalResolution);
                    img.Dispose();
                }
                catch
                {
                    return -3202;
                }
            }
            //白層の有無
            bool bWhite = paser.BoolValue("W");

            //ジョブコメント
            if (!paser.IsNull("C")){
                // The comment is trimmed to at most 30 bytes of UTF-8.
                Option.szJobComment = cutStringLength(paser.StringValue("C"), 30);
            }

            //印刷処理
            return PrintFile(szPrinter, Option, rcImage, szFunction, bWhite);
        }

        /// <summary>
        /// 指定したバイト数で、文字列を切り取る
        /// 先頭から何バイト目を最後にするか指定する
        /// </summary>
        /// <param name="str">切り取りたい文字列</param>
        static string cutStringLength(string str, int num)
        {
            String result = "";
            String tmp = "";

            // Grows the prefix one character at a time, up to the whole string at i = Length, and
            // keeps the last prefix within num bytes. The byte count only grows, so the first
            // overflow ends the search. With num 7 and three 3-byte characters, the result is the
            // first two (6 bytes).
            for (int i = 0; i < str.Length+1; i++){
                tmp = str.Substring(0, i);
                if (System.Text.Encoding.UTF8.GetByteCount(tmp) > num) break;
                result = tmp;
            }
            return result;
        }

        //GTファイル出力機能
        static int ExecuteSend(ArgPaser paser)
        {
            //プリンタ名
            string szPrinter = paser["P"];
            //GT3ファイルパス
            string szGT3File = paser.PathValue("A");
            //GT3ファイルをプリンタに送る
            return GTApi.PrintData(szPrinter, szGT3File);
        }

        //画像データ取り出し機能
        static int ExecuteExtract(ArgPaser paser)
        {
            //GT3ファイルパス
            string szGT3File = paser.PathValue("A");

            //プリンタ情報を保存する変数を用意
            GTDATA Data = new GTDATA(0);
            //画像ビットマップ用ビットマップを用意
            Bitmap bmpImage = new Bitmap(1, 1);
            //GT3ファイルからデータを取り出す
            int ret = GTApi.ExtractData(szGT3File, ref Data, ref bmpImage);
            // The 1 × 1 bitmap is passed by ref so ExtractData can supply the image. A negative
            // result from ExtractData is returned unchanged.
            if (ret < 0) return ret;

            //設定ファイルの出力
            string szXML;
            if (!paser.IsEmpty("X"))
            {
                //出力ファイルの設定
                try
                {
                    szXML = paser.PathValue("X");
                    // A false SaveXML result gives -3601, and an exception gives -3602.
                    if (!Utility.SaveXML<GTDATA>(szXML, Data))
                    {
                        return -3601;
                    }
                }
                catch
                {
                    return -3602;
                }
            }

            //画像ファイルの出力
            int w, h;
            if (!paser.IsEmpty("I"))
            {
                //必要であればリサイズ
                if (!paser.IsEmpty("S"))
                {
                    //指定値
                    w = int.Parse(paser["S"].Substring(0, 4));
                    h = int.Parse(paser["S"].Substring(4, 4));
                    //縦横比を保持する
                    if (w * bmpImage.Height > h * bmpImage.Width)
                    {
                        // The box is relatively wider than the image, so the height is kept and
                        // the width shrinks.
                        w = h * bmpImage.Width / bmpImage.Height;
                    }
                    else
                    {
                        // Here S is a pixel box, not 0.1 mm. For a 200 × 100 image with S
                        // 01000100, the test 10000 > 20000 fails, so h = 100 × 100 / 200 = 50 and
                        // the result is 100 × 50.
                        h = w * bmpImage.Height / bmpImage.Width;
                    }
                    //リサイズする
                    bmpImage = ResizeBitmap(bmpImage, new Size(w, h));
                }
                //出力ファイルの設定
                try
                {
                    szXML = paser.PathValue("I");
                    // Only a .png name is accepted (-3603 otherwise), and any exception while
                    // saving becomes -3604.
                    if (Path.GetExtension(szXML).ToUpper() != ".PNG")
                    {
                        return -3603;
                    }
                    bmpImage.Save(szXML);
                }
                catch
                {
                    return -3604;
                }
            }

            return 0;
        }

        #region ファイルデータの取り扱い

        //出力先を選択して配置先データを生成
        static int PrintFile(string szPrinter, GTOPTION Option, Rectangle rcImage, string szFile, bool bWhite)
        {
            int ret = 0;

            //拡張子チェック
            if (Path.GetExtension(szFile).ToUpper() != ".PNG")
            {
                return -2001;
            }
            //画像を開く
            Bitmap bmpImage;
            // Only .png names reach this point (-2001 otherwise), and a load failure gives -2002.
            try { bmpImage = new Bitmap(szFile); }
            catch { return -2002; }
            // The path depends on whether the pixel format has alpha and on byInk. Images without
            // alpha, and alpha images with byInk 0, print as one color layer; byTransLayer is set
            // to 0 for that call and restored afterwards. Otherwise the alpha mask and the color
            // image print in two passes.
            if (!Image.IsAlphaPixelFormat(bmpImage.PixelFormat))
            {
                //パラメータ
                byte byTransLayer = Option.byTransLayer;
                //カラー画像一層
                Option.byTransLayer = 0;
                ret = PrintImage(szPrinter, Option, rcImage, BitmapBGR(bmpImage, bWhite));
                //パラメータを戻す
                Option.byTransLayer = byTransLayer;
            }
            else if (Option.byInk == 0)
            {
                //パラメータ
                byte byTransLayer = Option.byTransLayer;
                //カラー画像一層
                Option.byTransLayer = 0;
                ret = PrintImage(szPrinter, Option, rcImage, BitmapBGRA(bmpImage, bWhite));
                //パラメータを戻す
                Option.byTransLayer = byTransLayer;
            }
            else
            {
                //パラメータ
                string szFileName = Path.GetTempFileName();
                // The first pass writes the alpha mask as layer 1 to a new temp file. The real
                // output name is kept here so it can be put back for the second pass. A failure
                // deletes the temp file and returns its code.
                string szTransFile = Option.szFileName;
                //アルファ層
                Option.byTransLayer = 1;
                Option.szFileName = szFileName;
                ret = PrintImage(szPrinter, Option, rcImage, BitmapAlpha(bmpImage));
                if (ret < 0)
                {
                    File.Delete(szFileName);
                    return ret;
                }
                //カラー画像重ね合わせ層
                Option.byTransLayer = 2;
                // The second pass, layer 2, points szTransFile at the mask file and writes to the
                // real output. Afterwards byTransLayer is left at 1 and szTransFile is cleared
                // before the temp file is deleted.
                Option.szTransFile = szFileName;
                Option.szFileName = szTransFile;
                ret = PrintImage(szPrinter, Option, rcImage, BitmapBGR(bmpImage, bWhite));
                //パラメータを戻す
                Option.byTransLayer = 1;
                Option.szTransFile = "";
                File.Delete(szFileName);
            }
            return ret;
        }

        //GT-3で使っているPhotoshopを元にしたビットマップ形式
        //赤とシアンを入れ替え、アルファとグレイスケールは値を複数用いる
        static Bitmap BitmapBGRA(Bitmap bmp, bool bWhite)
        {
            //変換行列
            float[][] matrixElement =  
            {
                //        R  G  B  A  W
                new float[]{0, 0, 1, 0, 0},
                new float[]{0, 1, 0, 0, 0},
                new float[]{1, 0, 0, 0, 0},
                new float[]{0, 0, 0, 1, 0},
                new float[]{0, 0, 0, 0, 1}               
            };
            // GDI+ treats each pixel as a row vector (R, G, B, A, 1) and multiplies it by this
            // matrix. Row i sends input channel i to the columns that hold 1, so red and blue
            // trade places while green and alpha pass through.
            return ConvertImage(matrixElement, bmp, bWhite);
        }

        //GT-3に必要なPhotoshopを元にしたビットマップ
        //赤とシアンを入れ替え、グレイスケールは値を複数用いる
        static Bitmap BitmapBGR(Bitmap bmp, bool bWhite)
        {
            //変換行列
            float[][] matrixElement =  
			{   //       R  G  B  A  W
				new float[]{0, 0, 1, 0, 0},
				new float[]{0, 1, 0, 0, 0},
				new float[]{1, 0, 0, 0, 0},
				new float[]{0, 0, 0, 0, 0},
				new float[]{0, 0, 0, 1, 1}
			};
            // Same red-blue swap, but the alpha row is zero and the last row puts 1 in the alpha
            // column. Every output pixel is therefore opaque, whatever its input alpha.
            return ConvertImage(matrixElement, bmp, bWhite);
        }

        //画像をRGB形式に変換（値は複数用いる）
        static Bitmap BitmapRGB(Bitmap bmp, bool bWhite)
        {
            //変換行列
            float[][] matrixElement =  
			{   //       R  G  B  A  W
				new float[]{1, 0, 0, 0, 0},
				new float[]{0, 1, 0, 0, 0},
				new float[]{0, 0, 1, 0, 0},
				new float[]{0, 0, 0, 0, 0},
				new float[]{0, 0, 0, 1, 1}
			};
            // Keeps the channel order and forces alpha to opaque, as BitmapBGR does.
            return ConvertImage(matrixElement, bmp, bWhite);
        }

        //アルファ層だけ抜き出した、グレイスケール
        static Bitmap BitmapAlpha(Bitmap bmp)
        {
            //変換行列
            float[][] matrixElement =  
            {    //       R  G  B  A  W
                new float[]{0, 0, 0, 0, 0},
                new float[]{0, 0, 0, 0, 0},
                new float[]{0, 0, 0, 0, 0},
                new float[]{1, 1, 1, 0, 0},
                new float[]{0, 0, 0, 1, 1}               
            };
            // Input alpha feeds red, green and blue, and alpha is forced to opaque. The result is
            // a grey mask in which fully opaque pixels are white and fully transparent ones black;
            // white remapping is never applied here.
            return ConvertImage(matrixElement, bmp, false);
        }

        /// <summary>
        /// Draws the source once, unscaled, through the given matrix into a new bitmap of the same
        /// size that the caller receives; the source bitmap is not changed.
        /// </summary>
        static Bitmap ConvertImage(float[][] matrixElement, Bitmap bmp, bool bWhite)
        {
            //pngはunsafeの処理で高速化できるが、.NET4では処理の都合でランタイムエラーになる
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorMatrix(new ColorMatrix(matrixElement));
            //白層はわざと白を254に落として255の場所が存在しないようにする
            if(bWhite)
            {
                // Pure white maps to 254 grey at every one of the 256 alpha levels, keeping the
                // alpha. The remap therefore catches white whatever alpha it carries, and no
                // output pixel is 255 white.
                ColorMap[] remapTable = new ColorMap[256];
                for(int i=0;i<256;++i)
                {
                    remapTable[i] = new ColorMap();
                    remapTable[i].OldColor = Color.FromArgb(i, 255, 255, 255);
                    remapTable[i].NewColor = Color.FromArgb(i, 254, 254, 254);
                }
                attr.SetRemapTable(remapTable);
            }
            //画像サイズを取得
            int width = bmp.Width;
            int height = bmp.Height;
            //出力画像よサイズを取得
            Bitmap bmpOut = new Bitmap(width, height);      //カラー用
            //変換処理
            Graphics g = Graphics.FromImage(bmpOut);
            g.DrawImage(
                bmp,
                new Rectangle(0, 0, width, height),
                0, 0, width, height,
                GraphicsUnit.Pixel,
                attr);
            g.Dispose();
            return bmpOut;
        }

        #endregion

        #region 印刷実行
        static int PrintImage(string szPrinter, GTOPTION Option, Rectangle rcImage, Bitmap bmpImage)
        {
            int ret = 0;

            //印刷可能範囲の確定
            Size sizePlaten = new Size();
            switch (Option.byPlatenSize)
            {
                // Platen sizes are whole inches per byPlatenSize code. An unknown code leaves the
                // size at 0 × 0, so the printer is closed with nothing sent.
                case 0:
                    sizePlaten = new Size(14, 16);
                    break;
                case 1:
                    sizePlaten = new Size(10, 12);
                    break;
                case 2:
                    sizePlaten = new Size(7, 8);
                    break;
                case 3:
                    sizePlaten = new Size(16, 18);
                    break;
            }
            // Platen inches become device pixels; for example, code 2 at 1200 dpi gives 8400 ×
            // 9600.
            int resolution = Option.byResolution == 0 ? 600 : 1200;
            sizePlaten.Width *= resolution;
            sizePlaten.Height *= resolution;

            //配置場所の指定値
            Rectangle rcDraw = rcImage;

            //印刷要求種類の位置だけ作成しておく
            Rectangle rcPrint = new Rectangle(0, 0, sizePlaten.Width, 600);

            // プリンタを開く
            IntPtr hDevice = IntPtr.Zero;
            // The printer is opened before the platen check, so an unknown size code still opens
            // and then closes it. An open failure returns at once.
            ret = GTApi.OpenPrinter(ref hDevice, szPrinter, Option);
            if (ret < 0) return ret;
            if (sizePlaten.IsEmpty) return GTApi.ClosePrinter(hDevice);


            //反復初期化
            Bitmap bmp = new Bitmap(rcPrint.Width, rcPrint.Height);
            bmp.SetResolution(resolution, resolution);
            Graphics g = Graphics.FromImage(bmp);
            // Nearest-neighbor copies source pixels without blending when DrawImage stretches the
            // image to the rcImage size.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;

            byte[] imageData = new byte[rcPrint.Width * rcPrint.Height * 3];

            //反復座標を計算
            Rectangle rcLayout = new Rectangle(rcDraw.Left, 0, rcDraw.Width, rcDraw.Height);
            // An image that starts above the platen is moved so the bands start at row 0. rcLayout
            // shifts up by the same amount, so the cut-off top lies outside the first band.
            if (rcDraw.Top < 0)
            {
                //オーバーフローしないように移動する
                rcLayout.Offset(0, rcDraw.Top);
                rcDraw.Offset(0, -rcDraw.Top);
            }
            if (rcDraw.Bottom > sizePlaten.Height - 1)
            {
                // Clamps the range so that rcDraw.Bottom equals the platen height.
                rcDraw.Height = sizePlaten.Height - 1 - rcDraw.Top + 1;
            }
            // Each pass renders one band of up to 600 rows and sends it with its platen row y.
            // With Top 100 and Bottom 1400, bands start at 100, 700 and 1300, and the last one is
            // 100 rows high.
            for (int y = rcDraw.Top; y < rcDraw.Bottom; y += 600)
            {
                if (bmpImage != null)
                {
                    g.Clear(Color.White);
                    // After drawing, rcLayout moves up 600 rows so the next band shows the next
                    // slice of the image; rows outside the image stay white.
                    g.DrawImage(bmpImage, rcLayout);
                    rcLayout.Offset(0, -rcPrint.Height);
                }
                if (y + 600 > rcDraw.Bottom)
                {
                    // Only the last band is shortened, and LockBits then reads just its top rows.
                    rcPrint.Height = rcDraw.Bottom - y;
                }
                //反復処理
                BitmapData dt = bmp.LockBits(rcPrint, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                Marshal.Copy(dt.Scan0, imageData, 0, rcPrint.Width * rcPrint.Height * 3);
                bmp.UnlockBits(dt);
                // A ProcessImage failure returns its code immediately.
                ret = GTApi.ProcessImage(hDevice, rcPrint.Size, imageData, y);
                if (ret < 0)
                {
                    return ret;
                }
            }
            g.Dispose();
            // The close result becomes the function's result.
            ret = GTApi.ClosePrinter(hDevice);
            return ret;
        }
        #endregion
        #endregion

        #region その他の処理

        //指定した大きさに画素を追加する
        static Bitmap ResizeBitmap(Bitmap bitmap, Size size)
        {
            //指定されたサイズのビットマップ画像を作成
            Bitmap resized = new Bitmap(size.Width, size.Height);

            //解像度を調整
            float resolution = bitmap.VerticalResolution * size.Height / bitmap.Height;
            // Sets the dpi so the physical height stays the same: 100 rows at 96 dpi resized to 50
            // rows gives 48 dpi.
            resized.SetResolution(resolution, resolution);

            //指定サイズにDraw
            using (Graphics g = Graphics.FromImage(resized))
            {
                // Starts fully transparent so the source's alpha is kept, then stretches the whole
                // source to the new size.
                g.Clear(Color.Transparent);
                g.DrawImage(bitmap, new Rectangle(Point.Empty, size));
            }

            return resized;
        }
        #endregion
    }
}
