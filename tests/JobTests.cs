/*
 * Each test runs one user job through the real forms: reading the saved disk image at start,
 * choosing one, making a new image, and dropping a tune with or without an image. Tests that
 * change Settings.Default put the old value back, and two of them also save it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MGOPN.Properties;
using Xunit;

namespace MGOPN.Tests
{
  /// <summary>One test a job, through the program's own forms.</summary>
  public class JobTests
  {
    [Fact]
    public void StartShowsTheSavedImage()
    {
      string saved = Settings.Default.DefaultDiskImage;
      Settings.Default.DefaultDiskImage = "/music/songs.d88";
      MainForm form = new MainForm();
      // The value is put back right after construction, so the asserts pass only if the form reads
      // it in its constructor.
      Settings.Default.DefaultDiskImage = saved;
      Assert.Equal("/music/songs.d88", Ui.Find<TextBox>(form, "textBoxDiskImage").Text);
      Assert.Equal("/music/songs.d88", MainForm.diskImageFile);
    }

    [Fact]
    public void SelectImageOnFirstStartShowsAndSavesTheChoice()
    {
      string saved = Settings.Default.DefaultDiskImage;
      string image = Path.Combine(Ui.Scratch(), "chosen.d88");
      File.WriteAllBytes(image, new byte[16]);
      Settings.Default.DefaultDiskImage = "";
      MainForm form = new MainForm();
      // The file dialog blocks inside the handler, so the timer answer must already be running
      // when the handler is called.
      using (Ui.AnswerFileDialog(image))
      {
        Ui.Handle(form, "buttonSelectDiskImage_Click", EventArgs.Empty);
      }
      Assert.Equal(image, Ui.Find<TextBox>(form, "textBoxDiskImage").Text);
      Assert.Equal(image, Settings.Default.DefaultDiskImage);
      Settings.Default.DefaultDiskImage = saved;
      Settings.Default.Save();
    }

    [Fact]
    public void NewImageMakesAFormatted1DDImageWithTheCompanionFiles()
    {
      string saved = Settings.Default.DefaultDiskImage;
      string image = Path.Combine(Ui.Scratch(), "new disk.d88");
      MainForm form = new MainForm();
      form.Show();
      bool created = false;
      using (Ui.AnswerFileDialog(image))
      using (Ui.Answer(f =>
      {
        // The timer fires every 100 ms while NewDiskImage stays open, so the flag keeps the create
        // button from being pressed more than once.
        if (!created && f is NewDiskImage)
        {
          created = true;
          Ui.Find<Button>(f, "buttonCreateImage").PerformClick();
        }
      }))
      {
        Ui.Handle(form, "buttonNewDiskImage_Click", EventArgs.Empty);
      }
      // The main window is expected to be enabled again once the new-image job ends.
      Assert.True(form.Enabled);
      // 80 tracks × 16 sectors × (16 + 256) bytes plus the 0x2B0-byte header gives 348848, a 1DD
      // image.
      Assert.Equal(348848, new FileInfo(image).Length);
      Assert.Equal(image, Ui.Find<TextBox>(form, "textBoxDiskImage").Text);
      Assert.Equal(image, Settings.Default.DefaultDiskImage);
      // A machine-language file starts with its little-endian load address, here 0xE000, followed
      // by the end address. That is why mgopnD.bin's body starts at byte 4.
      Assert.Equal(new byte[] { 0x00, 0xE0 }, Ui.ReadDiskFile(image, "mgopn.bin").Take(2));
      byte[] player = File.ReadAllBytes(Path.Combine(Ui.ProgramDir, "mgopnD.bin"));
      Assert.Equal(player, Ui.ReadDiskFile(image, "mgopnD.bin").Skip(4).Take(player.Length));
      // An ASCII file ends with 0x1A right after the copied content.
      Assert.Equal(0x1A, Ui.ReadDiskFile(image, "menu")[File.ReadAllBytes(Path.Combine(Ui.ProgramDir, "menu")).Length]);
      Assert.Equal(File.ReadAllBytes(Path.Combine(Ui.ProgramDir, "flist.txt")).Concat(new byte[] { 0x1A }), Ui.ReadDiskFile(image, "flist.txt").Take(11));
      Assert.False(File.Exists(Path.ChangeExtension(image, "bat")));
      Settings.Default.DefaultDiskImage = saved;
      Settings.Default.Save();
      form.Close();
    }

    [Fact]
    public void DropWritesThePartsAndTheTitleRecordIntoTheImage()
    {
      string dir = Ui.Scratch();
      string image = Path.Combine(dir, "songs.D88");
      NewDiskImage.FormatDiskImage(image, true, false, false);
      // 40 tracks × 4352 bytes + 688 gives 174768, a 1D image. The size stays the same after the
      // drop because the files go into the existing tracks.
      Assert.Equal(174768, new FileInfo(image).Length);
      string s98 = Ui.S98(dir, "tune.s98", 0x00, 0x40, 0x01, 0x00, 0x41, 0x02, 0xFF, 0x00, 0x40, 0x03, 0xFD);
      MainForm form = Ui.MainWindow(image, divideSize: "4");
      using (Ui.AnswerTitles("アイ"))
      {
        Ui.Drop(form, s98);
      }
      Assert.Equal(174768, new FileInfo(image).Length);
      // With a 4-byte part size, each part is a machine-language file with load 0x0000 and end
      // 0x0003, followed by its four bytes.
      Assert.Equal(new byte[] { 0, 0, 3, 0, 0x40, 0x01, 0x41, 0x02 }, Ui.ReadDiskFile(image, "tune00.mgo").Take(8));
      Assert.Equal(new byte[] { 0, 0, 3, 0, 0xFF, 0x40, 0x03, 0xFD }, Ui.ReadDiskFile(image, "tune01.mgo").Take(8));
      Assert.Null(Ui.ReadDiskFile(image, "tune02.mgo"));
      Assert.All(new[] { "mgopn.bin", "mgopnD.bin", "menu" }, name => Assert.NotNull(Ui.ReadDiskFile(image, name)));
      Assert.StartsWith("mgo list", Encoding.ASCII.GetString(Ui.ReadDiskFile(image, "flist.txt")));
      // Code page 28591 maps each byte to one char, so the title bytes 0xB1 0xB2 for アイ can be
      // matched directly.
      Assert.Contains("\xB1\xB2\rtune01\r10\r\x1A", Encoding.GetEncoding(28591).GetString(Ui.ReadDiskFile(image, "flist.txt")));
      // No intermediate part files or work folder are expected to remain once the parts are on the
      // image.
      Assert.Empty(Directory.GetFiles(dir, "tune_*"));
      Assert.False(Directory.Exists(Path.Combine(dir, "songs.files")));
      Assert.Contains("tune01.mgo", Ui.Log(form));
    }

    [Fact]
    public void DropWithNoImageWarnsAndConvertsNothing()
    {
      string dir = Ui.Scratch();
      string s98 = Ui.S98(dir, "tune.s98", 0xFD);
      MainForm form = Ui.MainWindow(Path.Combine(dir, "missing.d88"));
      bool warned = false;
      using (Ui.Answer(f =>
      {
        warned |= f.GetType().Name == "MessageBoxForm";
        f.Close();
      }))
      {
        Ui.Drop(form, s98);
      }
      Assert.True(warned);
      // Only the dropped file remains, so no part file was written.
      Assert.Equal(new[] { s98 }, Directory.GetFiles(dir));
    }
  }
}
