/*
 * Gives COM clients Data Matrix and QR code image generation, QR decoding, and copying of images
 * between files and the Windows Forms clipboard, all through the _QRcode dispatch interface. Each
 * generating or decoding method first hands its ZCM argument to JiaMi; when that returns false,
 * the method returns false or null without building any image. Images are made with ZXing writers
 * and are then either put on the clipboard or saved to a path, and the bitmaps are disposed
 * afterwards. The bool methods catch their own exceptions, show the exception text in a message
 * box and return false. The class has no fields, so calls share no state and can come in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace BriviNix
{
    /// <summary>
    /// ClassInterfaceType.None means the class exposes no automatic class interface, so COM clients
    /// reach the methods only through the explicitly declared _QRcode interface, identified by
    /// InterfaceId.
    /// </summary>
    [ComClass(ClassId, InterfaceId, EventsId), GuidAttribute(ClassId), ClassInterface(ClassInterfaceType.None)]
    public class QRcode : QRcode._QRcode
    {
    
        #region COM GUIDs
        // These  GUIDs provide the COM identity for this class 
        // and its COM interfaces. If you change them, existing 
        // clients will no longer be able to access the class.
        public const string ClassId = "1b7fe619-4ba7-4a6f-9fa5-405f8cfd12ea";
        /// <summary>
        /// The same value is also applied to _QRcode through GuidAttribute, so the interface and
        /// the ComClass declaration always agree.
        /// </summary>
        public const string InterfaceId = "30d44dde-0559-4e92-909f-f666ba5e73e5";
        public const string EventsId = "e4d683a6-6541-49f7-b305-ac4a1d988d54";
        #endregion
    
        // A creatable COM class must have a Public Sub New() 
        // with no parameters, otherwise, the class will not be 
        // registered in the COM registry and cannot be created 
        // via CreateObject.
        public QRcode()
        {
        }

        /// <summary>
        /// Late-bound COM callers resolve member names to these DispId numbers, 1 to 7. Renumbering
        /// or reusing one changes which method an existing caller reaches.
        /// </summary>
        [GuidAttribute(InterfaceId), ComVisible(true)]
        public interface _QRcode
        {

            [DispId(1)]
            bool JpgToClipboard(string Path);

            [DispId(2)]
            bool ClipboardSaveJpg(string Path);

            /// <summary>
            /// A caller going through this interface gets the defaults declared here, and a caller
            /// holding the class gets those on the class method. Both sets are currently equal: a
            /// width of 400, a margin of 1 and empty logo and ZCM strings.
            /// </summary>
            [DispId(3)]
            bool QRToClipboard(string QrInfo, int PWidth = 400, int PMargin = 1, string LogoName = "", string ZCM = "");

            [DispId(4)]
            bool QRToFile(string QrInfo, string FileName, int PWidth = 400, int PMargin = 1, string LogoName = "", string ZCM = "");

            [DispId(5)]
            string ReadQR(string FileName, string ZCM = "");

            [DispId(6)]
            bool DMToClipboard(string QrInfo, int PWidth = 200, int PMargin = 5, string ZCM = "");

            [DispId(7)]
            bool DMToFile(string QrInfo, string FileName, int PWidth = 200, int PMargin = 5, string ZCM = "");
        }

        /// <summary>
        /// Maps the registration string to a yes or no. A null ZCM is turned into an empty string
        /// by ?? and is handled like an empty one, which shows a prompt and returns false. The
        /// trial code passes only until its fixed date, and the two listed codes always pass. Any
        /// other string gets the same prompt as an empty one and returns false.
        /// </summary>
        private bool JiaMi(string ZCM)
        {
            bool functionReturnValue = false;
            try
            {
                switch (ZCM ?? "")
                {
                    case "":
                        {
                            Interaction.MsgBox("二维码控件试用，请输入注册码：ZCM=QQ10000001", MsgBoxStyle.Information, "QQ10000001");
                            return false;
                        }

                    case "QQ10000001":
                        {
                            // DateDiff with interval "D" counts day boundaries from the literal
                            // date to now. The trial code is therefore still accepted on that day
                            // itself, and from the next day on the result is at least 1 and the
                            // code is refused.
                            if (DateAndTime.DateDiff("D", "2021-7-31", DateAndTime.Now) > 0)
                            {
                                Interaction.MsgBox("二维码控件试用已过期，请联系", MsgBoxStyle.Information, "QQ10000001");
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }

                    // This and the next case accept the code with no date check, so these codes
                    // never expire.
                    case "<REGISTRATION_CODE_1>":
                        {
                            return true;
                        }

                    case "<REGISTRATION_CODE_2>":
                        {
                            return true;
                        }

                    default:
                        {
                            Interaction.MsgBox("二维码控件试用，请输入注册码：ZCM=QQ10000001", MsgBoxStyle.Information, "QQ10000001");
                            return false;
                        }
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("二维码控件注册码错误，请联系作者", MsgBoxStyle.Information, "QQ10000001");
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        // *********************
        public bool JpgToClipboard(string Path)
        {
            bool functionReturnValue = false;
            try
            {
                // Image.FromFile keeps the file open until the image is disposed. Passing true to
                // SetDataObject puts a copy on the clipboard that stays there after the process
                // exits, so disposing img right after does not empty the clipboard.
                System.Drawing.Image img = System.Drawing.Image.FromFile(Path);
                System.Windows.Forms.Clipboard.SetDataObject(img, true);
                img.Dispose();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("图片复制到剪切板函数: JpgToClipboard  出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        public bool ClipboardSaveJpg(string Path)
        {
            bool functionReturnValue = false;
            try
            {
                // Clipboard.GetImage returns null when the clipboard holds no image. img.Save then
                // throws, and the catch turns that into a false return.
                System.Drawing.Image img = System.Windows.Forms.Clipboard.GetImage();
                img.Save(Path);
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("剪切板保存为图片文件函数: ClipboardSaveJpg  出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        // *********************
        public bool QRToClipboard(string QrInfo, int PWidth = 400, int PMargin = 1, string LogoName = "", string ZCM = "")
        {
            bool functionReturnValue = false;
            if (!JiaMi(ZCM))
                return false;
            // Width and height are always equal, so the QR image is square and PWidth sets both
            // sides.
            var PHeight = PWidth;
            if (string.IsNullOrEmpty(LogoName))
            {
                try
                {
                    var writer = new ZXing.BarcodeWriter();
                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                    var options = new ZXing.QrCode.QrCodeEncodingOptions();
                    // With ECI disabled, no character set marker is written into the symbol, even
                    // though the text is encoded as UTF-8 bytes.
                    options.DisableECI = true;
                    options.CharacterSet = "UTF-8";
                    options.Width = PWidth;
                    options.Height = PHeight;
                    options.Margin = PMargin;
                    writer.Options = options;
                    var bitmap = writer.Write(QrInfo);
                    System.Windows.Forms.Clipboard.Clear();             // 解决分辨率小了结果会出现空白的问题
                    System.Windows.Forms.Clipboard.SetDataObject(bitmap, true);
                    bitmap.Dispose();
                    functionReturnValue = true;
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox("ZX生成二维码并复制函数: QRToClipboard 出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                    functionReturnValue = false;
                }
            }
            else
            {
                try
                {
                    // MultiFormatWriter.encode returns the raw module matrix, scaled to PWidth by
                    // PHeight. BarcodeWriter.Write(matrix) below then only renders it to a bitmap,
                    // which is why that writer needs no Format.
                    var barcodeWriter = new ZXing.MultiFormatWriter();
                    var _hints = new Dictionary<ZXing.EncodeHintType, object>();
                    _hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
                    _hints.Add(ZXing.EncodeHintType.MARGIN, PMargin);
                    // Level H lets about 30 percent of the codewords be recovered. The logo covers
                    // at most one third by one third of the symbol, which is about 11 percent of
                    // its area.
                    _hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
                    var matrix = barcodeWriter.encode(QrInfo, ZXing.BarcodeFormat.QR_CODE, PWidth, PHeight, _hints);
                    var writer = new ZXing.BarcodeWriter();
                    var qrBitmap = writer.Write(matrix);
                    // The array holds left, top, width and height of the dark modules. rec[2] and
                    // rec[3] are therefore the symbol size without the quiet zone.
                    int[] rec = matrix.getEnclosingRectangle(); // 获取二维码实际尺寸（去掉二维码两边空白后的实际尺寸）
                    var logo = new System.Drawing.Bitmap(LogoName);
                    // For example, with PWidth 400 and rec[2] 370, 370/3 is 123.33. A 100 pixel
                    // wide logo then gives logoWidth 100, and a 500 pixel wide one gives 123,
                    // because the logo is only ever scaled down.
                    var logoWidth = System.Convert.ToInt32(Math.Round(Math.Min(rec[2] / 3d, logo.Width))); // LOGO宽度
                    var logoHeight = System.Convert.ToInt32(Math.Round(Math.Min(rec[3] / 3d, logo.Height))); // LOGO高度
                    // Math.Round rounds halves to even. With a 400 pixel bitmap and logoWidth 123,
                    // (400-123)/2 = 138.5 gives 138, so the logo sits one pixel left of exact
                    // centre.
                    int logoLeft = System.Convert.ToInt32(Math.Round((qrBitmap.Width - logoWidth) / 2d)); // LOGO左边距
                    int logoTop = System.Convert.ToInt32(Math.Round((qrBitmap.Height - logoHeight) / 2d)); // LOGO上边距
                    // The QR bitmap is drawn into a new 32-bit ARGB bitmap so that the logo can be
                    // composited on top without changing qrBitmap.
                    var bitmapMerge = new System.Drawing.Bitmap(qrBitmap.Width, qrBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb); // 合并LOGO和二维码
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmapMerge))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.DrawImage(qrBitmap, 0, 0);
                    }

                    // This second Graphics starts with default quality settings, so the modes set
                    // above do not apply when the logo is scaled here.
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmapMerge))
                    {
                        // Filling white first means that transparent pixels in the logo show white
                        // instead of the dark modules underneath.
                        graphics.FillRectangle(System.Drawing.Brushes.White, logoLeft, logoTop, logoWidth, logoHeight);
                        graphics.DrawImage(logo, logoLeft, logoTop, logoWidth, logoHeight);
                    }

                    // The copy flag puts independent data on the clipboard, so all three bitmaps
                    // can be disposed straight after.
                    System.Windows.Forms.Clipboard.SetDataObject(bitmapMerge, true);
                    qrBitmap.Dispose();
                    logo.Dispose();
                    bitmapMerge.Dispose();
                    functionReturnValue = true;
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox("ZX生成二维码并复制函数: QRToClipboard  出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                    functionReturnValue = false;
                }
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Builds the same images as QRToClipboard, with the same settings and logo sizing, but
        /// saves them to FileName instead of the clipboard. A change to one method's rendering must
        /// be repeated in the other to keep the two outputs identical.
        /// </summary>
        public bool QRToFile(string QrInfo, string FileName, int PWidth = 400, int PMargin = 1, string LogoName = "", string ZCM = "")
        {
            bool functionReturnValue = false;
            if (!JiaMi(ZCM))
                return false;
            var PHeight = PWidth;
            if (string.IsNullOrEmpty(LogoName))
            {
                try
                {
                    var writer = new ZXing.BarcodeWriter();
                    writer.Format = ZXing.BarcodeFormat.QR_CODE;
                    var options = new ZXing.QrCode.QrCodeEncodingOptions();
                    options.DisableECI = true;
                    options.CharacterSet = "UTF-8";
                    options.Width = PWidth;
                    options.Height = PHeight;
                    options.Margin = PMargin;
                    writer.Options = options;
                    var bitmap = writer.Write(QrInfo);
                    // Save with only a path does not choose the format from the file extension. A
                    // bitmap created in memory like this one is written as PNG.
                    bitmap.Save(FileName);
                    bitmap.Dispose();
                    functionReturnValue = true;
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox("ZX生成二维码图片文件函数: QRToFile 出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                    functionReturnValue = false;
                }
            }
            else
            {
                try
                {
                    var barcodeWriter = new ZXing.MultiFormatWriter();
                    var _hints = new Dictionary<ZXing.EncodeHintType, object>();
                    _hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
                    _hints.Add(ZXing.EncodeHintType.MARGIN, PMargin);
                    _hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
                    var matrix = barcodeWriter.encode(QrInfo, ZXing.BarcodeFormat.QR_CODE, PWidth, PHeight, _hints);
                    var writer = new ZXing.BarcodeWriter();
                    var qrBitmap = writer.Write(matrix);
                    int[] rec = matrix.getEnclosingRectangle(); // 获取二维码实际尺寸（去掉二维码两边空白后的实际尺寸）
                    var logo = new System.Drawing.Bitmap(LogoName);
                    var logoWidth = System.Convert.ToInt32(Math.Round(Math.Min(rec[2] / 3d, logo.Width))); // LOGO宽度
                    var logoHeight = System.Convert.ToInt32(Math.Round(Math.Min(rec[3] / 3d, logo.Height))); // LOGO高度
                    int logoLeft = System.Convert.ToInt32(Math.Round((qrBitmap.Width - logoWidth) / 2d)); // LOGO左边距
                    int logoTop = System.Convert.ToInt32(Math.Round((qrBitmap.Height - logoHeight) / 2d)); // LOGO上边距
                    var bitmapMerge = new System.Drawing.Bitmap(qrBitmap.Width, qrBitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb); // 合并LOGO和二维码
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmapMerge))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.DrawImage(qrBitmap, 0, 0);
                    }

                    using (var graphics = System.Drawing.Graphics.FromImage(bitmapMerge))
                    {
                        graphics.FillRectangle(System.Drawing.Brushes.White, logoLeft, logoTop, logoWidth, logoHeight);
                        graphics.DrawImage(logo, logoLeft, logoTop, logoWidth, logoHeight);
                    }

                    qrBitmap.Dispose();
                    logo.Dispose();
                    // Saving after the sources are disposed works because bitmapMerge holds its
                    // own pixels, copied in by DrawImage.
                    bitmapMerge.Save(FileName);
                    bitmapMerge.Dispose();
                    functionReturnValue = true;
                }
                catch (Exception ex)
                {
                    Interaction.MsgBox("ZX生成二维码图片文件函数: QRToFile 出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                    functionReturnValue = false;
                }
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Returns null when JiaMi refuses the code, an empty string when no QR code is found, and
        /// otherwise the decoded text. There is no catch here, so a missing or unreadable file
        /// raises an exception to the COM caller instead of showing a message box.
        /// </summary>
        public string ReadQR(string FileName, string ZCM = "")
        {
            if (!JiaMi(ZCM))
                return null;
            var reader = new ZXing.BarcodeReader();
            // Byte segments are decoded as UTF-8, which matches the character set the writers in
            // this class use.
            reader.Options.CharacterSet = "UTF-8";
            var bitmap = new System.Drawing.Bitmap(FileName);
            var result = reader.Decode(bitmap);
            bitmap.Dispose();
            if (result == null)
            {
                return "";
            }
            else
            {
                return result.Text;
            }
        }

        // *********************
        public bool DMToClipboard(string QrInfo, int PWidth = 200, int PMargin = 5, string ZCM = "")
        {
            bool functionReturnValue = false;
            if (!JiaMi(ZCM))
                return false;
            var PHeight = PWidth;
            try
            {
                var writer = new ZXing.BarcodeWriter();
                writer.Format = ZXing.BarcodeFormat.DATA_MATRIX;
                var options = new ZXing.Datamatrix.DatamatrixEncodingOptions();
                // ASCII encodation fixes one mode instead of automatic switching; the original note
                // says the output is read over TCP or USB and otherwise comes out garbled.
                options.DefaultEncodation = ZXing.Datamatrix.Encoder.Encodation.ASCII;                            // 无压缩  自动编码方式不适合其他程序读取（从TCP USB这些读取会乱码）
                // The minimum and maximum sizes bound the symbol in modules. With FORCE_SQUARE,
                // the encoder picks the smallest square symbol from 10 by 10 upward that holds the
                // data, and it throws from Write if none fits.
                options.MinSize = new ZXing.Dimension(10, 10);
                options.MaxSize = new ZXing.Dimension(150, 150);
                options.SymbolShape = ZXing.Datamatrix.Encoder.SymbolShapeHint.FORCE_SQUARE;
                // GS1 format makes the writer start the data with an FNC1 codeword, so readers
                // treat the content as GS1 element strings.
                options.GS1Format = true;
                options.Width = PWidth;
                options.Height = PHeight;
                options.Margin = PMargin;
                writer.Options = options;
                var bitmap = writer.Write(QrInfo);
                System.Windows.Forms.Clipboard.Clear();             // 解决分辨率小了结果会出现空白的问题
                System.Windows.Forms.Clipboard.SetDataObject(bitmap, true);
                bitmap.Dispose();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("ZX生成二维码并复制函数: DMToClipboard 出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Uses the same encoding options as DMToClipboard and saves the image to FileName. Both
        /// option blocks must be changed together to keep clipboard and file output identical.
        /// </summary>
        public bool DMToFile(string QrInfo, string FileName, int PWidth = 200, int PMargin = 5, string ZCM = "")
        {
            bool functionReturnValue = false;
            if (!JiaMi(ZCM))
                return false;
            var PHeight = PWidth;
            try
            {
                var writer = new ZXing.BarcodeWriter();
                writer.Format = ZXing.BarcodeFormat.DATA_MATRIX;
                var options = new ZXing.Datamatrix.DatamatrixEncodingOptions();
                options.DefaultEncodation = ZXing.Datamatrix.Encoder.Encodation.ASCII;                            // 无压缩  自动编码方式不适合其他程序读取（从TCP USB这些读取会乱码）
                options.MinSize = new ZXing.Dimension(10, 10);
                options.MaxSize = new ZXing.Dimension(150, 150);
                options.SymbolShape = ZXing.Datamatrix.Encoder.SymbolShapeHint.FORCE_SQUARE;
                options.GS1Format = true;
                options.Width = PWidth;
                options.Height = PHeight;
                options.Margin = PMargin;
                writer.Options = options;
                var bitmap = writer.Write(QrInfo);
                // As in QRToFile, the format comes from the bitmap and not from the extension, so
                // the file is written as PNG.
                bitmap.Save(FileName);
                bitmap.Dispose();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("ZX生成二维码图片文件函数: DMToFile 出错了，请联系作者" + "\r\n" + ex.ToString(), MsgBoxStyle.Information, "QQ10000001");
                functionReturnValue = false;
            }

            return functionReturnValue;
        }
    }
}
