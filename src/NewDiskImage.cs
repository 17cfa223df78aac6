/*
 * Lets the user create a new D88 disk image from a small dialog. The click handler picks the save
 * path, and FormatDiskImage writes a Shift_JIS batch file next to the image. That batch calls
 * d88tool.exe from the program's folder to format the image as 1D or 1DD with BASIC, then
 * optionally adds the player binaries and the selector files. The batch runs through cmd, its
 * output is captured and the batch is deleted. Results pass back through the shared
 * MainForm.diskImageFile and MainForm.infoString.
 */
#region 使用した名前空間
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
#endregion

namespace MGOPN
{
  /// <summary>
  /// 新規ディスクイメージ作成ウインドウ
  /// </summary>
  public partial class NewDiskImage : Form
  {
    /// <summary>初期化</summary>
    public NewDiskImage()
    {
      // Builds the controls with 1DD and both include boxes checked by default, and wires the
      // Click and Load handlers.
      InitializeComponent();
    }

    /// <summary>作成ボタンをクリックすると、新規ディスクイメージを作成する</summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonCreateImage_Click(object sender, EventArgs e)
    {
      // Stays empty when the dialog is cancelled, so the info area is cleared rather than left
      // with an old message.
      string GenerationMessage = "";

      //SaveFileDialogクラスのインスタンスを作成
      SaveFileDialog sfd = new SaveFileDialog();

      string fname;

      //はじめのファイル名
      if (MainForm.diskImageFile == "")
      {
        // A bare name has no directory, so InitialDirectory becomes empty and the dialog opens in
        // the current directory.
        fname = "mgopn_new.d88";
      }
      else
      {
        fname = MainForm.diskImageFile;
      }

      //はじめに「ファイル名」で表示されるファイル名
      sfd.FileName = Path.GetFileName(fname);

      //はじめに表示されるフォルダを指定する
      //指定しない（空の文字列）の時は、現在のディレクトリが表示される
      sfd.InitialDirectory = Path.GetDirectoryName(fname);

      //[ファイルの種類]に表示される選択肢を指定する
      //指定しないとすべてのファイルが表示される
      sfd.Filter = "D88ファイル(*.d88)|*.d88|すべてのファイル(*.*)|*.*";

      //[ファイルの種類]ではじめに選択されるものを指定する
      //1番目の「D88ファイル」が選択されているようにする
      sfd.FilterIndex = 1;

      //タイトルを設定する
      sfd.Title = "ファイル名を入力してください";

      //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
      sfd.RestoreDirectory = true;

      //ダイアログを表示する
      if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        //ファイル名を処理
        GenerationMessage = FormatDiskImage(sfd.FileName, radioButton1D.Checked, checkBoxIncludePlayer.Checked, checkBoxIncludeSelector.Checked);

        //開くファイルを記憶
        MainForm.diskImageFile = sfd.FileName;
      }

      //情報欄に表示メッセージ格納
      MainForm.infoString = GenerationMessage;

      //閉じる（Disposeでは、Monoで親ウインドウが無効のまま残る）
      this.Close();

    }


    /// <summary>新規ディスクイメージを作成する</summary>
    /// <param name="imageName">ディスクイメージのパス</param>
    /// <param name="switch1D">1Dで作成？（1DDでなく）</param>
    /// <param name="includePlayer">演奏プログラムを含める</param>
    /// <param name="includeSelector">セレクタプログラムを含める</param>
    public static string FormatDiskImage(string imageName, bool switch1D, bool includePlayer, bool includeSelector)
    {
      // The process output is appended after a single space, so a returned message always starts
      // with " ".
      string resultString = "";

      string diskName = imageName;

      //このプログラムのフォルダ（d88tool.exeと同梱ファイルの場所）
      string dirPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

      //現在のディレクトリ
      string currentPath = Directory.GetCurrentDirectory();

      //バッチ・ファイル（BAT）のファイル名
      string batFileName = Path.ChangeExtension(imageName, "bat");

      //バッチ・ファイル（BAT）作成
      StreamWriter sw = new StreamWriter(batFileName, false, System.Text.Encoding.GetEncoding("shift_jis"));

      // The tool path is the executable's folder, absolute, so it holds after the move below.
      sw.Write("@\"" + dirPath + "\\d88tool.exe\" ");

      //D88ファイルの存在するディレクトリに移動する
      Directory.SetCurrentDirectory(Path.GetDirectoryName(diskName));


      // Only the bare name is written, e.g. C:\work\a.d88 becomes "a.d88". This works because the
      // current directory was just moved to the image's folder, and cmd inherits it when started
      // below.
      sw.Write(QuoteForBatch(Path.GetFileName(diskName))); //フォーマットするファイル名

      // The dialog passes radioButton1D.Checked here, so 1DD is used unless 1D is selected.
      if (switch1D == true)
      {
        sw.WriteLine(" -1dbas");
      }
      else
      {
        sw.WriteLine(" -1ddbas");
      }

      //開くファイルを記憶
      MainForm.diskImageFile = diskName;

      //演奏プログラム(マシン語)を含める
      if (includePlayer == true)
      {
        // Each added file is a separate d88tool call on the same image, using the absolute program
        // folder so it resolves from the image's directory.
        sw.WriteLine("@\"" + dirPath + "\\d88tool.exe\" " + QuoteForBatch(Path.GetFileName(diskName)) + " \"" + dirPath + "\\mgopn.bin\" -bin 0xe000");
        sw.WriteLine("@\"" + dirPath + "\\d88tool.exe\" " + QuoteForBatch(Path.GetFileName(diskName)) + " \"" + dirPath + "\\mgopnD.bin\" -bin 0xe000");
      }

      //セレクター(BASIC)を含める
      if (includeSelector == true)
      {
        sw.WriteLine("@\"" + dirPath + "\\d88tool.exe\" " + QuoteForBatch(Path.GetFileName(diskName)) + " \"" + dirPath + "\\menu\" -asc");
        sw.WriteLine("@\"" + dirPath + "\\d88tool.exe\" " + QuoteForBatch(Path.GetFileName(diskName)) + " \"" + dirPath + "\\flist.txt\" -asc");
      }

      // Closing flushes the batch to disk; it must happen before cmd reads the file.
      sw.Close();

      //ディスクフォーマットの実行
      Process p = new Process();
      // A batch file is run through cmd, as Windows itself does for a .bat.
      p.StartInfo.FileName = "cmd.exe";
      // Shell execute must be off for standard output to be redirected.
      p.StartInfo.UseShellExecute = false;
      p.StartInfo.RedirectStandardOutput = true;
      p.StartInfo.RedirectStandardInput = false;
      p.StartInfo.CreateNoWindow = true;
      // /c makes cmd run the batch and exit; the path is quoted in case it holds spaces.
      p.StartInfo.Arguments = "/c \"" + batFileName + "\"";
      p.Start();
      //標準出力
      resultString = resultString + " " + p.StandardOutput.ReadToEnd();
      // Output is read to the end before waiting, so a full output pipe cannot block the child
      // while this thread waits.
      p.WaitForExit();
      p.Dispose();

      //後始末
      File.Delete(batFileName);

      //元のディレクトリに戻す
      Directory.SetCurrentDirectory(currentPath);

      return resultString;
    }

    /// <summary>バッチ・ファイルの引数として安全に扱えるよう引用符で囲む</summary>
    /// <param name="value">引数</param>
    private static string QuoteForBatch(string value)
    {
      // Doubles percent signs, which a batch file would otherwise expand, and wraps the value in
      // quotes. For example, 50%.d88 becomes "50%%.d88".
      return "\"" + value.Replace("%", "%%") + "\"";
    }

    /// <summary>フォームの初期化時に「作成」ボタンを活性化する</summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NewDiskImage_Load(object sender, EventArgs e)
    {
      // Pressing Enter triggers creation, and focus starts on the button.
      this.AcceptButton = this.buttonCreateImage;
      this.ActiveControl = this.buttonCreateImage;
    }

    #region 作成グラフィックユーザインタフェース
    /// <summary>使用されているすべてのリソースをクリーンアップします。</summary>
    /// <param name="disposing">マネージ リソースは破棄する場合は true、破棄しない場合は false です。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewDiskImage));
      this.buttonCreateImage = new System.Windows.Forms.Button();
      this.radioButton1DD = new System.Windows.Forms.RadioButton();
      this.radioButton1D = new System.Windows.Forms.RadioButton();
      this.checkBoxIncludePlayer = new System.Windows.Forms.CheckBox();
      this.checkBoxIncludeSelector = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonCreateImage
      // 
      this.buttonCreateImage.Location = new System.Drawing.Point(98, 97);
      this.buttonCreateImage.Name = "buttonCreateImage";
      this.buttonCreateImage.Size = new System.Drawing.Size(110, 25);
      this.buttonCreateImage.TabIndex = 0;
      this.buttonCreateImage.Text = "作成";
      this.buttonCreateImage.UseVisualStyleBackColor = true;
      this.buttonCreateImage.Click += new System.EventHandler(this.buttonCreateImage_Click);
      // 
      // radioButton1DD
      // 
      this.radioButton1DD.AutoSize = true;
      this.radioButton1DD.Checked = true;
      this.radioButton1DD.Location = new System.Drawing.Point(6, 18);
      this.radioButton1DD.Name = "radioButton1DD";
      this.radioButton1DD.Size = new System.Drawing.Size(45, 16);
      this.radioButton1DD.TabIndex = 0;
      this.radioButton1DD.TabStop = true;
      this.radioButton1DD.Text = "1DD";
      this.radioButton1DD.UseVisualStyleBackColor = true;
      // 
      // radioButton1D
      // 
      this.radioButton1D.AutoSize = true;
      this.radioButton1D.Location = new System.Drawing.Point(6, 39);
      this.radioButton1D.Name = "radioButton1D";
      this.radioButton1D.Size = new System.Drawing.Size(37, 16);
      this.radioButton1D.TabIndex = 1;
      this.radioButton1D.Text = "1D";
      this.radioButton1D.UseVisualStyleBackColor = true;
      // 
      // checkBoxIncludePlayer
      // 
      this.checkBoxIncludePlayer.AutoSize = true;
      this.checkBoxIncludePlayer.Checked = true;
      this.checkBoxIncludePlayer.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxIncludePlayer.Location = new System.Drawing.Point(111, 30);
      this.checkBoxIncludePlayer.Name = "checkBoxIncludePlayer";
      this.checkBoxIncludePlayer.Size = new System.Drawing.Size(172, 16);
      this.checkBoxIncludePlayer.TabIndex = 2;
      this.checkBoxIncludePlayer.Text = "演奏プログラム(マシン語)を含む";
      this.checkBoxIncludePlayer.UseVisualStyleBackColor = true;
      // 
      // checkBoxIncludeSelector
      // 
      this.checkBoxIncludeSelector.AutoSize = true;
      this.checkBoxIncludeSelector.Checked = true;
      this.checkBoxIncludeSelector.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxIncludeSelector.Location = new System.Drawing.Point(111, 51);
      this.checkBoxIncludeSelector.Name = "checkBoxIncludeSelector";
      this.checkBoxIncludeSelector.Size = new System.Drawing.Size(142, 16);
      this.checkBoxIncludeSelector.TabIndex = 3;
      this.checkBoxIncludeSelector.Text = "セレクター(BASIC)を含む";
      this.checkBoxIncludeSelector.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.radioButton1D);
      this.groupBox1.Controls.Add(this.radioButton1DD);
      this.groupBox1.Location = new System.Drawing.Point(38, 12);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(57, 63);
      this.groupBox1.TabIndex = 1;
      this.groupBox1.TabStop = false;
      // 
      // NewDiskImage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(309, 134);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.checkBoxIncludeSelector);
      this.Controls.Add(this.checkBoxIncludePlayer);
      this.Controls.Add(this.buttonCreateImage);
      this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NewDiskImage";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "新規ディスクイメージ作成";
      this.TopMost = true;
      this.Load += new System.EventHandler(this.NewDiskImage_Load);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    /// <summary>
    /// Only radioButton1D and the two check boxes are read by code; radioButton1DD is the grouped
    /// alternative that keeps 1D unchecked.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private Button buttonCreateImage;
    private RadioButton radioButton1DD;
    private RadioButton radioButton1D;
    private CheckBox checkBoxIncludePlayer;
    private CheckBox checkBoxIncludeSelector;
    private GroupBox groupBox1;
    #endregion //作成グラフィックユーザインタフェース
  }
}
