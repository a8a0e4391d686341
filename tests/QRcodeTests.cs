/*
 * Exercises the QRcode object's file, clipboard and reading calls through xUnit. Each test gets a
 * fresh instance and its own temporary folder. Images written by QRToFile or DMToFile are read
 * back with ReadQR to check the round trip, and small solid-colour pictures from Picture serve as
 * logos, inputs or blank images. Failure paths are checked with ShowsMessageBox, which runs a call
 * while closing any form it opens, and then the captured return value is asserted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The jobs share the clipboard and open message boxes, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QRcodeTests : IDisposable
{
    // A code that JiaMi accepts, as a registered caller passes it.
    const string ZCM = "<REGISTRATION_CODE_1>";

    readonly BriviNix.QRcode qr = new BriviNix.QRcode();
    /// <summary>
    /// Each test instance creates a uniquely named folder under the temp path, so tests never see
    /// each other's files, and Dispose deletes it recursively.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public void Dispose() => Directory.Delete(dir, true);

    string File(string name) => Path.Combine(dir, name);

    /// <summary>
    /// Saves a square picture of one colour, size by size pixels, in the test folder and returns
    /// its full path.
    /// </summary>
    string Picture(string name, Color color, int size)
    {
        using (var bitmap = new Bitmap(size, size))
        {
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.Clear(color);
            bitmap.Save(File(name));
        }
        return File(name);
    }

    // Runs the call while a second thread closes every message box it opens; tells whether one opened.
    static bool ShowsMessageBox(Action call)
    {
        bool done = false, shown = false;
        // Every 100 ms it snapshots OpenForms with ToArray, so closing a form cannot change the
        // collection being walked, and closes each form on its own thread through Invoke. An
        // InvalidOperationException, for example from a form already gone, is ignored and retried
        // on the next pass.
        var closer = new Thread(() =>
        {
            while (!Volatile.Read(ref done))
            {
                try
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        form.Invoke((Action)form.Close);
                        shown = true;
                    }
                }
                catch (InvalidOperationException) { }
                Thread.Sleep(100);
            }
        });
        closer.Start();
        try { call(); }
        finally { Volatile.Write(ref done, true); closer.Join(); }
        return shown;
    }

    [Fact]
    public void QRToFileWritesACodeThatReadQRReadsBack()
    {
        const string text = "BriviNix 二维码 ünïcode";
        Assert.True(qr.QRToFile(text, File("qr.png"), 300, 1, "", ZCM));
        using (var image = Image.FromFile(File("qr.png")))
            Assert.Equal(new Size(300, 300), image.Size);
        Assert.Equal(text, qr.ReadQR(File("qr.png"), ZCM));

        var logo = Picture("logo.png", Color.Red, 60);
        Assert.True(qr.QRToFile(text, File("logo-qr.png"), 400, 1, logo, ZCM));
        Assert.Equal(text, qr.ReadQR(File("logo-qr.png"), ZCM));
        using (var image = new Bitmap(File("logo-qr.png")))
        {
            // The test expects the 400-pixel code's centre to show the red logo, and a point 35
            // pixels to its right not to.
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(200, 200).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), image.GetPixel(200 + 35, 200).ToArgb());
        }
    }

    [Fact]
    public void DMToFileWritesAGS1DataMatrixThatReadQRReadsBack()
    {
        Assert.True(qr.DMToFile("0104012345678901", File("dm.png"), 200, 5, ZCM));
        Assert.Equal("0104012345678901", qr.ReadQR(File("dm.png"), ZCM));

        // More than a 144x144 symbol holds fails inside the call, which reports it in a message box.
        bool written = true;
        Assert.True(ShowsMessageBox(() => written = qr.DMToFile(new string('7', 3200), File("big.png"), 200, 5, ZCM)));
        Assert.False(written);
        // A failed call leaves no file behind.
        Assert.False(System.IO.File.Exists(File("big.png")));
    }

    [Fact]
    public void ReadQROfAnImageWithoutACodeIsEmpty()
    {
        // A picture without a code gives an empty string, unlike the null a refused registration
        // code gives below.
        Assert.Equal("", qr.ReadQR(Picture("blank.png", Color.White, 100), ZCM));
    }

    [Fact]
    public void ClipboardCallsReportWhetherTheyWorked()
    {
        Assert.True(qr.QRToClipboard("clipboard", 200, 1, "", ZCM));
        Assert.True(qr.QRToClipboard("clipboard", 200, 1, Picture("logo.png", Color.Blue, 40), ZCM));
        Assert.True(qr.DMToClipboard("0104012345678901", 200, 5, ZCM));
        Assert.True(qr.JpgToClipboard(Picture("picture.png", Color.Green, 50)));

        bool copied = true, saved = true;
        Assert.True(ShowsMessageBox(() => copied = qr.JpgToClipboard(File("missing.jpg"))));
        Assert.False(copied);
        // Mono's X11 clipboard gives no image back, so this is the path where none is there.
        Assert.True(ShowsMessageBox(() => saved = qr.ClipboardSaveJpg(File("saved.jpg"))));
        Assert.False(saved);
    }

    [Theory]
    [InlineData("")]
    [InlineData("QQ10000001")]
    [InlineData("QQ10000002")]
    public void TheRegistrationCheckRefusesEmptyExpiredAndUnknownCodes(string code)
    {
        // The flags start true, so each false afterwards proves that the call itself returned
        // false.
        bool qrFile = true, dmFile = true, qrClipboard = true, dmClipboard = true;
        string read = "";
        Assert.True(ShowsMessageBox(() => qrFile = qr.QRToFile("x", File("qr.png"), 200, 1, "", code)));
        Assert.True(ShowsMessageBox(() => dmFile = qr.DMToFile("01", File("dm.png"), 200, 5, code)));
        Assert.True(ShowsMessageBox(() => qrClipboard = qr.QRToClipboard("x", 200, 1, "", code)));
        Assert.True(ShowsMessageBox(() => dmClipboard = qr.DMToClipboard("01", 200, 5, code)));
        Assert.True(ShowsMessageBox(() => read = qr.ReadQR(Picture("blank.png", Color.White, 50), code)));
        Assert.False(qrFile || dmFile || qrClipboard || dmClipboard);
        Assert.Null(read);
        // Refusal happens before anything is written, so neither file exists.
        Assert.False(System.IO.File.Exists(File("qr.png")) || System.IO.File.Exists(File("dm.png")));
    }
}
