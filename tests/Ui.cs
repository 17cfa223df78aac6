using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MGOPN.Tests
{
  /// <summary>Drives the forms as a user would: dialogs are answered from a timer while they are open.</summary>
  static class Ui
  {
    /// <summary>The test output folder holds the program, d88tool.exe, the cmd stand-in and the companion files.</summary>
    public static readonly string ProgramDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

    static Ui()
    {
      Environment.SetEnvironmentVariable("PATH", ProgramDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>A fresh scratch folder, also the working directory: the program finds its tools in its own folder from any start folder.</summary>
    public static string Scratch()
    {
      string dir = Path.Combine(Path.GetTempPath(), "mgopn-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      Directory.SetCurrentDirectory(dir);
      return dir;
    }

    /// <summary>Hands every open form to act, ten times a second, until disposed.</summary>
    public static IDisposable Answer(Action<Form> act)
    {
      Timer timer = new Timer { Interval = 100 };
      timer.Tick += (s, e) =>
      {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
        {
          act(f);
        }
      };
      timer.Start();
      return timer;
    }

    /// <summary>Types the title into each title dialog and presses 決定.</summary>
    public static IDisposable AnswerTitles(string title)
    {
      return Answer(f =>
      {
        if (f is InputTitleInfo)
        {
          Find<TextBox>(f, "textBoxTitleInfo").Text = title;
          Find<Button>(f, "buttonDecide").PerformClick();
        }
      });
    }

    /// <summary>Types the path into an open or save file dialog and accepts it.</summary>
    public static IDisposable AnswerFileDialog(string path)
    {
      return Answer(f =>
      {
        if (f.GetType().FullName.Contains("DialogForm"))
        {
          All(f).OfType<ComboBox>().ElementAt(1).Text = path;
          All(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }
      });
    }

    static IEnumerable<Control> All(Control parent)
    {
      foreach (Control c in parent.Controls)
      {
        yield return c;
        foreach (Control d in All(c))
        {
          yield return d;
        }
      }
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
      return (T)form.Controls.Find(name, true)[0];
    }

    /// <summary>Calls a form's private event handler, as its control does.</summary>
    public static void Handle(Form form, string handler, EventArgs e)
    {
      form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, e });
    }

    /// <summary>Drops the files on the main window.</summary>
    public static void Drop(MainForm form, params string[] files)
    {
      Handle(form, "MainForm_DragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
    }

    /// <summary>A main window with the given options; the image box is ticked only when an image is named.</summary>
    public static MainForm MainWindow(string image = "", bool divide = true, string divideSize = "8192", string sizeCap = "245760")
    {
      MainForm form = new MainForm();
      Find<TextBox>(form, "textBoxDiskImage").Text = image;
      Find<CheckBox>(form, "checkBoxAddImage").Checked = image != "";
      Find<CheckBox>(form, "checkBoxDivide").Checked = divide;
      Find<TextBox>(form, "textBoxDivide").Text = divideSize;
      Find<TextBox>(form, "textBoxSize").Text = sizeCap;
      return form;
    }

    public static string Log(MainForm form)
    {
      return Find<TextBox>(form, "textBoxLog").Text;
    }

    /// <summary>An S98 V3 file: 10/1000 s sync, one OPN device, title "Test", then the data bytes.</summary>
    public static string S98(string dir, string name, params byte[] data)
    {
      byte[] head = new byte[0x30];
      Encoding.ASCII.GetBytes("S983").CopyTo(head, 0);
      BitConverter.GetBytes(10).CopyTo(head, 4);
      BitConverter.GetBytes(1000).CopyTo(head, 8);
      BitConverter.GetBytes(0x30).CopyTo(head, 0x10);
      BitConverter.GetBytes(0x35).CopyTo(head, 0x14);
      BitConverter.GetBytes(1).CopyTo(head, 0x1C);
      BitConverter.GetBytes(2).CopyTo(head, 0x20);
      string path = Path.Combine(dir, name);
      File.WriteAllBytes(path, head.Concat(Encoding.ASCII.GetBytes("Test\0")).Concat(data).ToArray());
      return path;
    }

    /// <summary>The named file's bytes as Disk BASIC stores them on a D88 image, or null.</summary>
    public static byte[] ReadDiskFile(string image, string name)
    {
      byte[] d = File.ReadAllBytes(image);
      Func<int, int, int> sector = (t, r) => BitConverter.ToInt32(d, 0x20 + 4 * t) + (r - 1) * 272 + 16;
      for (int k = 0; k < 192; k++)
      {
        int e = sector(18, 1 + k / 16) + (k % 16) * 16;
        if (Encoding.ASCII.GetString(d, e, 9) != Path.GetFileNameWithoutExtension(name).PadRight(6) + Path.GetExtension(name).TrimStart('.').PadRight(3))
        {
          continue;
        }
        List<byte> bytes = new List<byte>();
        int fat = sector(18, 14);
        for (int c = d[e + 10]; ; c = d[fat + c])
        {
          int sectors = (d[fat + c] >= 0xC0) ? d[fat + c] - 0xC0 : 8;
          for (int s = 0; s < sectors; s++)
          {
            bytes.AddRange(d.Skip(sector(c / 2, (c % 2) * 8 + 1 + s)).Take(256));
          }
          if (d[fat + c] >= 0xC0)
          {
            return bytes.ToArray();
          }
        }
      }
      return null;
    }
  }
}
