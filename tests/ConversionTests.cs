/*
 * Each test builds an input file in a scratch folder and drives the main window or the title
 * dialog through Ui. It then checks the log and the converted part files byte for byte. Title
 * dialogs that open during a drop are answered by Ui's timer, so each drop sits inside an
 * AnswerTitles scope.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MGOPN.Tests
{
  /// <summary>The conversion rules and the dialogs that the drop jobs rest on.</summary>
  public class ConversionTests
  {
    [Fact]
    public void S98DropLogsTheHeaderAndConvertsWithTheOptions()
    {
      string dir = Ui.Scratch();
      // With the PSG volume at 150, register 8's 0x0F becomes 22 and is clamped to 0x0F, and
      // register 9's 0x08 becomes 0x0C. Register 10's 0x1F has the envelope bit set and stays as
      // it is. The length bytes 0xD8 0x04 read as 0x58 + 4 × 128 = 600.
      string s98 = Ui.S98(dir, "tune.s98",
        0x00, 0x08, 0x0F, 0x00, 0x09, 0x08, 0x00, 0x0A, 0x1F,   // PSG volumes: scaled, clamped, envelope left alone
        0x00, 0x24, 0x55,                                       // timer register: left out
        0x00, 0xA4, 0x22, 0x00, 0xA0, 0x33,                     // fused into one command
        0x00, 0x30, 0x11, 0x00, 0x30, 0x11,                     // the repeat is dropped
        0xFF, 0xFE, 0xD8, 0x04, 0xFD);                          // sync, wait 600, end
      MainForm form = Ui.MainWindow();
      Ui.Find<TextBox>(form, "textBoxPSGVol").Text = "150";
      using (Ui.AnswerTitles("A"))
      {
        Ui.Drop(form, s98);
      }
      Assert.Contains(" Format : S98 V3\r\n Sync   : 10/1000 sec.\r\n Device : OPN(YM2203)\r\n Title  : Test\r\n", Ui.Log(form));
      // The 0xA4 then 0xA0 pair comes out as the single command 0xE4 0x22 0x33, and the repeated
      // 0x30 0x11 appears once.
      Assert.Equal(new byte[] { 0x08, 0x0F, 0x09, 0x0C, 0x0A, 0x1F, 0xE4, 0x22, 0x33, 0x30, 0x11, 0xFF, 0xFE, 0xFF, 0xFE, 0xFF, 0xFE, 0x5C, 0xFD },
        File.ReadAllBytes(Path.Combine(dir, "tune_00.bin")));
    }

    [Fact]
    public void VgmDropGivesOneSyncPerFrameAndSkipsDataBlocks()
    {
      string dir = Ui.Scratch();
      byte[] head = new byte[0x100];
      Encoding.ASCII.GetBytes("Vgm ").CopyTo(head, 0);
      head[8] = 0x71;
      head[9] = 0x01;
      // The VGM data offset counts from 0x34, so the commands start at 0x34 + 0xCC = 0x100, right
      // after this header.
      head[0x34] = 0xCC;
      byte[] data =
      {
        0x55, 0x30, 0x11,
        0x67, 0x66, 0x00, 0x03, 0x00, 0x00, 0x00, 0xAA, 0xBB, 0xCC,   // data block, skipped
        0x61, 0x2A, 0x00,                                             // 42 samples: one frame
        0x55, 0x31, 0x22,
        0x62,                                                         // 735 samples: 17 frames, 21 left
        0x55, 0x31, 0x22,                                             // repeat, dropped
        0x70, 0x61, 0x14, 0x00,                                       // 1 + 20 samples: the next frame
        0x66,
      };
      string vgm = Path.Combine(dir, "tune.vgm");
      File.WriteAllBytes(vgm, head.Concat(data).ToArray());
      MainForm form = Ui.MainWindow();
      using (Ui.AnswerTitles("A"))
      {
        Ui.Drop(form, vgm);
      }
      Assert.Contains(" Format : Vgm 1.71\r\n", Ui.Log(form));
      // One sync follows 0x30 0x11. After 0x31 0x22, the 735-sample wait gives 17 syncs, and 21 +
      // 1 + 20 reaches 42 for one more, so 18 syncs come before 0xFD.
      byte[] expected = new byte[] { 0x30, 0x11, 0xFF, 0x31, 0x22 }.Concat(Enumerable.Repeat((byte)0xFF, 18)).Concat(new byte[] { 0xFD }).ToArray();
      Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "tune_00.bin")));
    }

    [Fact]
    public void SizeCapEndsTheDataAcrossParts()
    {
      string dir = Ui.Scratch();
      string s98 = Ui.S98(dir, "tune.s98", 0x00, 0x40, 0x00, 0x00, 0x41, 0x00, 0xFF, 0x00, 0x40, 0x01, 0xFD);
      // The first part holds the two 2-byte writes and the second gets 0xFF. Adding 0x40 0x01
      // would pass the 6-byte cap once the end byte is counted, so the data ends there and no
      // third part is made.
      MainForm form = Ui.MainWindow(divideSize: "4", sizeCap: "6");
      using (Ui.AnswerTitles("A"))
      {
        Ui.Drop(form, s98);
      }
      Assert.Equal(new byte[] { 0x40, 0x00, 0x41, 0x00 }, File.ReadAllBytes(Path.Combine(dir, "tune_00.bin")));
      Assert.Equal(new byte[] { 0xFF, 0xFD }, File.ReadAllBytes(Path.Combine(dir, "tune_01.bin")));
      Assert.False(File.Exists(Path.Combine(dir, "tune_02.bin")));
    }

    [Fact]
    public void TitleDialogEncodesIntoTheMachinesCharacterCodes()
    {
      MainForm.infoString = "tune.s98";
      // Voiced kana come out as a base code plus 0xDE, with hiragana が using a different base than
      // katakana ガ. 月 and π take two bytes each, starting with 0x14.
      using (Ui.AnswerTitles("Aアガがａ月π"))
      {
        new InputTitleInfo("Test").ShowDialog();
      }
      Assert.Equal("Aアガがａ月π", MainForm.infoString);
      Assert.Equal(new byte[] { 0x41, 0xB1, 0xB6, 0xDE, 0x96, 0xDE, 0x61, 0x14, 0x31, 0x14, 0x40 }, MainForm.infoByte);
    }

    [Fact]
    public void OtherFormatIsReportedAndTheNextFileStillConverts()
    {
      string dir = Ui.Scratch();
      string text = Path.Combine(dir, "notes.txt");
      File.WriteAllText(text, "not music");
      string s98 = Ui.S98(dir, "tune.s98", 0xFF, 0xFD);
      MainForm form = Ui.MainWindow();
      using (Ui.AnswerTitles("A"))
      {
        Ui.Drop(form, text, s98);
      }
      // The file in an unsupported format is only logged and gets no part file, and the drop goes
      // on to the next file.
      Assert.Contains("非対応の形式です", Ui.Log(form));
      Assert.False(File.Exists(Path.Combine(dir, "notes_00.bin")));
      Assert.Equal(new byte[] { 0xFF, 0xFD }, File.ReadAllBytes(Path.Combine(dir, "tune_00.bin")));
    }

    [Fact]
    public void SizeFieldsShowTheirValueInHex()
    {
      MainForm form = new MainForm();
      Ui.Find<TextBox>(form, "textBoxSize").Text = "4096";
      Assert.Equal("(0x1000)", Ui.Find<Label>(form, "labelSizeHex").Text);
      Ui.Find<TextBox>(form, "textBoxDivide").Text = "255";
      Assert.Equal("(0xFF)", Ui.Find<Label>(form, "labelDivide").Text);
      Ui.Find<TextBox>(form, "textBoxDivide").Text = "12ab";
      // Text that isn't a decimal number shows as 0x0.
      Assert.Equal("(0x0)", Ui.Find<Label>(form, "labelDivide").Text);
    }
  }
}
