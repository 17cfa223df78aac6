/*
 * Converts dropped S98 or VGM music logs into a compact stream of register writes and wait bytes,
 * saved as one "_all.bin" file or as numbered split files. It can also copy those files into a D88
 * disk image through a generated batch of d88tool.exe calls. MainForm_DragDrop prepares the image
 * folder, then for each file ReadS98 loads the bytes into byteData and ConvertAll picks ConvertS98
 * or ConvertVGM from the first three bytes. Both converters walk byteData with a cursor advanced
 * by ToBYTE and ToDWORD, and hold register writes in a list until a wait or end byte. They send
 * output through WriteFile, which switches to the next split file via CreateFileDivided. A
 * converter must open the first file through CreateFileDivided before WriteFile is called. The
 * form shares static fields with the NewDiskImage and InputTitleInfo dialogs, and reads and writes
 * them around each dialog.
 */
namespace MGOPN
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Holds the options, the log box and the per-conversion output state. Conversion runs on the
    /// UI thread inside the drop handler, so the form does not respond until every dropped file is
    /// done.
    /// </summary>
    public class MainForm : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Indexed by the device type of the last device entry in an S98 header. Type 0 ("NONE") is
        /// shown when the header lists no devices.
        /// </summary>
        private string[] deviceName = new string[] { "NONE", "PSG(YM2149)", "OPN(YM2203)", "OPN2(YM2612)", "OPNA(YM2608)", "OPM(YM2151)", "OPLL(YM2413)", "OPL(YM3526)", "OPL2(YM3812)", "OPL3(YMF262)", "PSG(AY-3-8910)", "DCSG(SN76489" };
        /// <summary>
        /// Holds the whole input file, loaded by ReadS98. The parsers read it only through ToBYTE
        /// and ToDWORD, which advance a cursor passed by reference.
        /// </summary>
        private byte[] byteData;
        /// <summary>
        /// The output file currently being written. CreateFileDivided replaces it, and its Length
        /// is used both for the split check in WriteFile and for the size cap check.
        /// </summary>
        public FileStream fs;
        public BinaryWriter bw;
        /// <summary>
        /// Index of the current split file, so 0 gives "_00.bin" and 3 gives "_03.bin". A value of
        /// -1 selects the single "_all.bin" file. After conversion it names the last non-empty
        /// split file, which ConvertAll uses as the loop bound and in flist.txt.
        /// </summary>
        public int fileCnt;
        /// <summary>
        /// Sum of the divide size for every split file already closed. Added to fs.Length, it gives
        /// the total output so far for the size cap.
        /// </summary>
        public int fileAllSize;
        /// <summary>
        /// Shared with the NewDiskImage dialog, which can change it. It is saved to the settings
        /// after the dialog closes.
        /// </summary>
        public static string diskImageFile;
        public static string diskImageDir;
        /// <summary>
        /// Receives the input file name before InputTitleInfo opens and is logged as the display
        /// title afterwards.
        /// </summary>
        public static string infoString;
        /// <summary>
        /// Replaced with a new empty list before InputTitleInfo opens. Whatever it holds once the
        /// dialog closes becomes titleByte, which goes into flist.txt.
        /// </summary>
        public static List<byte> infoByte;
        public static List<byte> titleByte;
        /// <summary>
        /// Milliseconds per output tick, written in decimal as the third record of each flist.txt
        /// entry.
        /// </summary>
        public static uint syncTime;
        private TextBox textBoxSize;
        private Label labelSizeHex;
        private CheckBox checkBoxLimitSize;
        private CheckBox checkBoxOptimize;
        private CheckBox checkBoxDivide;
        private Label labelDivide;
        private TextBox textBoxDivide;
        private CheckBox checkBoxPSGVol;
        private TextBox textBoxPSGVol;
        private Label label4;
        private Label label5;
        private TextBox textBoxLog;
        private TextBox textBoxDiskImage;
        private Button buttonNewDiskImage;
        private CheckBox checkBoxAddImage;
        private GroupBox groupBox2;
        private Button buttonSelectDiskImage;
        private Label label1;
        private GroupBox groupBox1;
        private RadioButton radioButtonFormatImage;
        private RadioButton radioButtonAddImage;
        private GroupBox groupBox3;
        private CheckBox checkBoxDeleteTmpFolder;
        private CheckBox checkBoxDeleteDivBinary;

        public MainForm()
        {
            // The saved default image path is copied into both the text box and diskImageFile, so
            // the open dialog starts from it.
            this.InitializeComponent();
            this.AllowDrop = true;
            this.textBoxDiskImage.Text = MGOPN.Properties.Settings.Default.DefaultDiskImage;
            diskImageFile = this.textBoxDiskImage.Text;
        }

        private void buttonNewDiskImage_Click(object sender, EventArgs e)
        {
            // infoString is cleared before the modal dialog opens, and diskImageFile is read back
            // once it closes. The path is saved even if the dialog left it unchanged.
            NewDiskImage image = new NewDiskImage();
            infoString = "";
            image.ShowDialog();
            this.textBoxDiskImage.Text = diskImageFile;
            MGOPN.Properties.Settings.Default.DefaultDiskImage = diskImageFile;
            MGOPN.Properties.Settings.Default.Save();
        }

        private void buttonSelectDiskImage_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // An empty path gets an empty initial directory, because Path.GetDirectoryName throws
            // on an empty string.
            dialog.InitialDirectory = (diskImageFile == "") ? "" : Path.GetDirectoryName(diskImageFile);
            dialog.FileName = Path.GetFileName(diskImageFile);
            dialog.Filter = "D88ファイル(*.d88)|*.d88|すべてのファイル(*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.Title = "ディスクイメージを選択してください";
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                diskImageFile = dialog.FileName;
                this.textBoxDiskImage.Text = diskImageFile;
                MGOPN.Properties.Settings.Default.DefaultDiskImage = diskImageFile;
                MGOPN.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Opens a new output file next to the source file and replaces fs and bw. For "song.s98",
        /// fCnt 3 gives "song_03.bin" and -1 gives "song_all.bin". FileMode.Create truncates any
        /// file left by an earlier run. The caller must close the previous fs first.
        /// </summary>
        private void CreateFileDivided(string fileNameS98, int fCnt)
        {
            string str;
            if (fCnt < 0)
            {
                str = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_all.bin";
            }
            else
            {
                str = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_" + String.Format("{0:d2}", fCnt) + ".bin";
            }
            this.textBoxLog.Text = this.textBoxLog.Text + " 中間ファイル作成 : " + Path.GetFileName(str) + "\r\n";
            this.fs = new FileStream(str, FileMode.Create);
            this.bw = new BinaryWriter(this.fs);
        }

        private void ConvertAll(string fileNameS98)
        {
            titleByte = new List<byte>();
            this.textBoxLog.Text = this.textBoxLog.Text + "-------------------------------------------------------------\r\n";
            this.textBoxLog.Text += "[ファイル]\r\n " + fileNameS98 + "\r\n\r\n";
            this.textBoxLog.Text = this.textBoxLog.Text + "[ヘッダ情報]\r\n";
            bool converted = true;
            // The first three bytes are compared as ASCII with "S98" and "Vgm". Any other header
            // is only logged, and nothing else below runs for that file.
            if (((this.byteData[0] == 0x53) && (this.byteData[1] == 0x39)) && (this.byteData[2] == 0x38))
            {
                this.ConvertS98(fileNameS98);
            }
            else if (((this.byteData[0] == 0x56) && (this.byteData[1] == 0x67)) && (this.byteData[2] == 0x6D))
            {
                this.ConvertVGM(fileNameS98);
            }
            else
            {
                this.textBoxLog.Text = this.textBoxLog.Text + "*******************************\r\n非対応の形式です.\r\n*******************************\r\n";
                converted = false;
            }
            // The last split file can be empty when the final byte filled the previous file,
            // because WriteFile then opens the next file at once. That file is deleted and fileCnt
            // is moved back so later loops stop at the last real file.
            if (converted && this.checkBoxDivide.Checked)
            {
                string path = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_" + String.Format("{0:d2}", this.fileCnt) + ".bin";
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length == 0L)
                {
                    this.textBoxLog.Text += " 0バイトのファイル [" + Path.GetFileName(path) + "] は削除します.\r\n";
                    this.fileCnt--;
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            if (converted && this.checkBoxAddImage.Checked)
            {
                int num;
                string str2;
                // Four-character prefix for the names inside the image, taken after removing dots
                // and spaces. For example, "my song.s98" becomes "mysongs98" and then "myso".
                // Names with fewer than four characters left make Substring throw. Two inputs that
                // share a prefix collide in the checks below.
                string str3 = Path.GetFileName(fileNameS98).Replace(".", "").Replace(" ", "").Substring(0, 4);
                string toolDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                string currentPath = Directory.GetCurrentDirectory();
                // The working directory becomes the image folder, so the relative .mgo names,
                // flist.txt and cmd.exe, which inherits the directory, all resolve there. It is
                // restored after the batch has run.
                Directory.SetCurrentDirectory(diskImageDir);
                // A batch file of d88tool commands is built next to the image and run once per
                // input file; it calls d88tool.exe from the program's own folder.
                string batFileName = Path.ChangeExtension(diskImageFile, "bat");
                StreamWriter writer = new StreamWriter(batFileName, false, Encoding.GetEncoding("shift_jis"));
                // Each existing "_NN.bin" is copied to prefix plus the two-digit index plus
                // ".mgo", for example "myso03.mgo". A line is then added to the batch to write
                // that file into the image.
                if (this.fileCnt != -1)
                {
                    num = 0;
                    while (num <= this.fileCnt)
                    {
                        str2 = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_" + String.Format("{0:d2}", num) + ".bin";
                        if (File.Exists(str2))
                        {
                            string str4 = str3 + String.Format("{0:d2}", num) + ".mgo";
                            // Finding the name already in the folder means an earlier file from
                            // the same drop had the same prefix. The loop stops, and the files
                            // copied before that keep their batch lines.
                            if (File.Exists(str4))
                            {
                                string text = " ディスクイメージ内に同じファイル名(" + Path.GetFileName(str4) + ")が存在します\r\nS98ファイルの先頭4文字が重ならないようにしてください.\r\n";
                                MessageBox.Show(text, "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                this.textBoxLog.Text = this.textBoxLog.Text + text;
                                break;
                            }
                            File.Copy(str2, str4, true);
                            this.textBoxLog.Text += " " + Path.GetFileName(str2) + " を " + str4 + " にリネームしました.\r\n";
                            writer.WriteLine("@\"" + toolDir + "\\d88tool.exe\" \"" + diskImageFile + "\" \"" + str4 + "\" -bin 0x0000");
                        }
                        num++;
                    }
                }
                else
                {
                    str2 = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_all.bin";
                    if (File.Exists(str2))
                    {
                        // Unsplit output gets the fixed suffix "al", as in "mysoal.mgo".
                        string str6 = str3 + "al.mgo";
                        if (File.Exists(str6))
                        {
                            string str7 = " ディスクイメージ内に同じファイル名(" + Path.GetFileName(str6) + ")が存在します\r\nS98ファイルの先頭4文字が重ならないようにしてください.\r\n";
                            MessageBox.Show(str7, "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            this.textBoxLog.Text = this.textBoxLog.Text + str7;
                        }
                        else
                        {
                            File.Copy(str2, str6, true);
                            this.textBoxLog.Text += " " + Path.GetFileName(str2) + " を " + str6 + " にリネームしました.\r\n";
                            writer.WriteLine("@\"" + toolDir + "\\d88tool.exe\" \"" + diskImageFile + "\" \"" + str6 + "\" -bin 0x0000");
                        }
                    }
                }
                // flist.txt was started with "mgo list" by the drop handler, and each converted
                // file appends three CR-terminated records. They are the title bytes, the last
                // file name without extension and syncTime in decimal. For example, prefix "myso",
                // fileCnt 2 and syncTime 10 append the title, "myso02" and "10". Characters are
                // cast straight to bytes, so only ASCII survives.
                FileStream stream = new FileStream("flist.txt", FileMode.OpenOrCreate);
                stream.Seek(0L, SeekOrigin.End);
                foreach (byte num2 in titleByte)
                {
                    stream.WriteByte(num2);
                }
                stream.WriteByte(13);
                string str8 = (this.fileCnt != -1) ? (str3 + String.Format("{0:d2}", this.fileCnt)) : (str3 + "al");
                foreach (char ch in str8)
                {
                    stream.WriteByte((byte) ch);
                }
                stream.WriteByte(13);
                string str9 = String.Format("{0:d}", syncTime);
                foreach (char ch2 in str9)
                {
                    stream.WriteByte((byte) ch2);
                }
                stream.WriteByte(13);
                stream.Close();
                stream.Dispose();
                // flist.txt is written into the image after all music files, in ASCII mode, so the
                // image gets the list as it stands after this file was added.
                writer.WriteLine("@\"" + toolDir + "\\d88tool.exe\" \"" + diskImageFile + "\" flist.txt -asc");
                writer.Close();
                // Runs the batch through a hidden cmd.exe and puts its output into the log.
                // ReadToEnd comes before WaitForExit so the child cannot block on a full output
                // pipe.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Arguments = "/c \"" + batFileName + "\"";
                process.Start();
                this.textBoxLog.Text = this.textBoxLog.Text + process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Dispose();
                File.Delete(batFileName);
                Directory.SetCurrentDirectory(currentPath);
                // Deletes only the "_NN.bin" or "_all.bin" intermediates next to the source. The
                // .mgo copies stay in the image folder until the drop handler removes it.
                if (this.checkBoxDeleteDivBinary.Checked)
                {
                    if (this.fileCnt != -1)
                    {
                        for (num = 0; num <= this.fileCnt; num++)
                        {
                            string str10 = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_" + String.Format("{0:d2}", num) + ".bin";
                            if (File.Exists(str10))
                            {
                                try
                                {
                                    File.Delete(str10);
                                }
                                catch (IOException)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        string str12 = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_all.bin";
                        if (File.Exists(str12))
                        {
                            try
                            {
                                File.Delete(str12);
                            }
                            catch (IOException)
                            {
                            }
                        }
                    }
                }
            }
            this.textBoxLog.Text = this.textBoxLog.Text + "\r\n 終了しました.\r\n";
            // Moves the caret to the end and scrolls so the newest log lines are visible.
            this.textBoxLog.SelectionStart = this.textBoxLog.Text.Length;
            this.textBoxLog.Focus();
            this.textBoxLog.ScrollToCaret();
        }

        private void ConvertS98(string fileNameS98)
        {
            // Byte 3 is logged as a character, the version digit that follows "S98".
            this.textBoxLog.Text += " Format : S98 V" + (char)this.byteData[3] + "\r\n";
            int i = 4;
            // Header dwords are read in order from offset 4. The timer numerator and denominator
            // come first, then the title offset at 16, the data offset at 20 and the device count
            // at 28. Device entries of 16 bytes start at 32.
            uint syncNumerator = this.ToDWORD(ref i);
            uint syncDenominator = this.ToDWORD(ref i);
            // A zero numerator or denominator falls back to 10/1000 s. syncTime uses integer
            // division, so 10/1000 gives 10 ms and 1/60 gives 1000/60 = 16 ms.
            if (syncNumerator == 0)
            {
                syncNumerator = 10;
            }
            if (syncDenominator == 0)
            {
                syncDenominator = 1000;
            }
            this.textBoxLog.Text += " Sync   : " + syncNumerator + "/" + syncDenominator + " sec.\r\n";
            syncTime = (syncNumerator * 1000) / syncDenominator;
            this.ToDWORD(ref i);
            uint titleOffset = this.ToDWORD(ref i);
            uint dataOffset = this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            uint deviceCount = this.ToDWORD(ref i);
            // Each device entry overwrites the same struct, so only the last entry is kept. With
            // no entries the defaults stay, type 0 and the preset clock.
            DeviceInfo info = new DeviceInfo();
            info.deviceType = 0;
            info.clock = 0x79e000;
            if (deviceCount > 0)
            {
                for (long j = 0; j < deviceCount; j++)
                {
                    info.deviceType = this.ToDWORD(ref i);
                    info.clock = this.ToDWORD(ref i);
                    info.pan = this.ToDWORD(ref i);
                    info.reserve = this.ToDWORD(ref i);
                }
            }
            // A device type of 12 or more is outside deviceName and throws
            // IndexOutOfRangeException.
            this.textBoxLog.Text = this.textBoxLog.Text + " Device : " + this.deviceName[(int) info.deviceType] + "\r\n";
            this.textBoxLog.Text += " Title  : ";
            string title = "";
            titleByte.Clear();
            // The title runs from titleOffset up to the first byte below 0x20 or the end of the
            // data. Each byte is turned into one char, so multibyte text is not decoded. An empty
            // or missing title becomes "なし".
            if (titleOffset != 0)
            {
                i = (int) titleOffset;
                byte num;
                do
                {
                    num = this.ToBYTE(ref i);
                    if (num >= 0x20)
                    {
                        title = title + Convert.ToChar(num);
                    }
                }
                while ((num >= 0x20) && (i < this.byteData.Length));
                if (title == "")
                {
                    title = "なし";
                }
            }
            else
            {
                title = "なし";
            }
            this.textBoxLog.Text += title + "\r\n\r\n";
            infoByte = new List<byte>();
            infoString = Path.GetFileName(fileNameS98);
            // A modal dialog opens with the parsed title. titleByte is then taken from infoByte,
            // and infoString is logged as the title shown.
            new InputTitleInfo(title).ShowDialog();
            titleByte = infoByte;
            this.textBoxLog.Text += "[表示タイトル]\r\n " + infoString + "\r\n\r\n";
            i = (int) dataOffset;
            this.textBoxLog.Text += "[コンバート開始]\r\n";
            // Splitting starts at file 0. Without splitting, -1 sends everything to "_all.bin".
            this.fileCnt = 0;
            this.fileAllSize = 0;
            if (!this.checkBoxDivide.Checked)
            {
                this.fileCnt = -1;
            }
            this.CreateFileDivided(fileNameS98, this.fileCnt);
            bool firstWrite = true;
            // Last value written to each register, starting at 0xFF. With optimizing on, a write
            // equal to the stored value is dropped, apart from the first write, which always goes
            // out.
            byte[] buffer = new byte[0x100];
            for (int k = 0; k < 0x100; k++)
            {
                buffer[k] = 0xff;
            }
            List<byte> list = new List<byte>();
            byte dat;
            do
            {
                // Any byte below 0xFD starts a three-byte write: this byte, a register and a
                // value. This byte is not copied, so writes from every device index share one
                // output stream. 0xFD ends the data, and 0xFE and 0xFF are handled in the else
                // branch.
                dat = this.ToBYTE(ref i);
                if (dat < 0xfd)
                {
                    byte register = this.ToBYTE(ref i);
                    byte value = this.ToBYTE(ref i);
                    // Registers 0x21 to 0x26 are never written out, but they still update buffer
                    // below.
                    if ((register <= 0x20) || (register >= 0x27))
                    {
                        // PSG registers 8 to 10 with values below 0x10 are scaled by the percent
                        // box using integer math. At 90%, 15 becomes 135/100 = 13. At 150%, 12
                        // gives 18, which is clamped to 15. Values of 0x10 or more are left as
                        // they are.
                        if (this.checkBoxPSGVol.Checked && (((register >= 8) && (register <= 10)) && (value < 0x10)))
                        {
                            int num11;
                            if (int.TryParse(this.textBoxPSGVol.Text, out num11))
                            {
                                value = (byte)((value * num11) / 100);
                                if (value > 0x0f)   // out of range
                                {
                                    value = 0x0f;
                                }
                            }
                        }
                        if (this.checkBoxOptimize.Checked)
                        {
                            // For registers 0xA4 to 0xA6 the next three source bytes are read
                            // ahead. If they are device 0 writing register-4, both writes merge
                            // into one three-byte entry: register|0x40, this value, then that
                            // value. For example, 00 A4 22 00 A0 69 becomes E4 22 69. Otherwise
                            // the cursor moves back 3 and this write is kept alone. Writes to
                            // these registers skip the duplicate check.
                            if ((register >= 0xa4) && (register <= 0xa6))
                            {
                                byte num12 = this.ToBYTE(ref i);
                                byte num13 = this.ToBYTE(ref i);
                                byte num14 = this.ToBYTE(ref i);
                                if ((num12 == 0) && (num13 == (register - 4)))
                                {
                                    list.Add((byte)(register | 0x40));
                                    list.Add(value);
                                    list.Add(num14);
                                    buffer[num13] = num14;
                                }
                                else
                                {
                                    i -= 3;
                                    list.Add(register);
                                    list.Add(value);
                                }
                            }
                            else if (firstWrite || (buffer[register] != value))
                            {
                                firstWrite = false;
                                list.Add(register);
                                list.Add(value);
                            }
                        }
                        else
                        {
                            list.Add(register);
                            list.Add(value);
                        }
                    }
                    // buffer is updated for dropped and unchanged writes too, so it always holds
                    // the source's latest value.
                    buffer[register] = value;
                }
                else
                {
                    // Register writes are held back until the next sync or end byte, so a size cap
                    // never splits a frame: the whole group is flushed only when it still fits.
                    // Otherwise the end marker 0xFD replaces the current byte, which also ends the
                    // parse loop. The total counts earlier split files plus this one plus the held
                    // bytes plus one byte for the marker. A size that does not parse sets no cap.
                    if (!this.checkBoxLimitSize.Checked || !int.TryParse(this.textBoxSize.Text, out int sizeCap) || ((((this.fileAllSize + this.fs.Length) + list.Count) + 1L) < sizeCap))
                    {
                        foreach (byte num15 in list)  // now flush the cached OPN commands to the file
                        {
                            this.WriteFile(num15, fileNameS98);
                        }
                        list.Clear();   // remove cached
                    }
                    else
                    { 
                        // When the cap is reached, the held writes are discarded and 0xFD is
                        // written in place of the sync byte, which also ends the loop.
                        dat = 0xfd;
                    }
                    this.WriteFile(dat, fileNameS98);   // write marker (0xFD: end, 0xFE: waits)
                    if (dat != 0xfe)
                    {
                        continue;
                    }
                    // Reads a little-endian base-128 count, 7 bits per byte, where a set high bit
                    // means another byte follows. For example, 85 01 gives 5 | (1 << 7) = 133.
                    ulong num17 = 0L;
                    byte num16 = 0;
                    int num18 = 0;
                    do 
                    {
                        num16 = this.ToBYTE(ref i);
                        num17 |= ((ulong) (num16 & 0x7f)) << num18;
                        num18 += 7;
                    }
                    while ((num16 & 0x80) != 0);
                    // After adding 2, counts above 255 are split into 255-tick waits. For example,
                    // 300 writes FE FF FE 2D, that is 255 plus 45 ticks, with the first FE already
                    // written above. A count of 135 writes only FE 87.
                    for (num17 += 2L; num17 > 0xffL; num17 -= 0xffL)
                    {
                        this.WriteFile(0xff, fileNameS98);
                        this.WriteFile(0xfe, fileNameS98);
                    }
                    num16 = (byte) num17;
                    this.WriteFile(num16, fileNameS98);
                }
            }
            while (dat != 0xfd);
            // The last file is closed here. ConvertAll reopens the final file by name for its own
            // checks.
            this.bw.Close();
            this.fs.Close();
            this.fs.Dispose();
            // The same trailing empty-file removal as in ConvertAll runs here first. By the time
            // ConvertAll checks, fileCnt already names the previous file.
            if (this.checkBoxDivide.Checked)
            {
                string path = Path.GetDirectoryName(fileNameS98) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileNameS98) + "_" + String.Format("{0:d2}", this.fileCnt) + ".bin";
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length == 0L)
                {
                    this.textBoxLog.Text += " 0バイトのファイル [" + Path.GetFileName(path) + "] は削除します.\r\n";
                    this.fileCnt--;
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void ConvertVGM(string fileNameS98)
        {
            int i = 4;
            this.ToDWORD(ref i);
            uint versionBcd = this.ToDWORD(ref i);
            // The version is stored as BCD digits. For example, 0x171 gives 1 + 7*10 + 1*100 =
            // 171, logged as 1.71.
            uint version = (((versionBcd & 15) + (((versionBcd & 240) >> 4) * 10)) + (((versionBcd & 0xf00) >> 8) * 100)) + (((versionBcd & 0xf000) >> 12) * 0x3e8);
            this.textBoxLog.Text += " Format : Vgm " + (version / 100.0f).ToString() + "\r\n";
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            // The data offset field is relative to its own position, 0x34. After the read i is
            // 0x38, so subtracting 4 gives value + 0x34. A field of 0x0C, for example, gives data
            // at 0x40.
            uint dataOffset = this.ToDWORD(ref i) + (uint) i;
            dataOffset -= 4;
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            this.ToDWORD(ref i);
            // The output tick is fixed at 1 ms for VGM, but waits are regrouped into frames of
            // samplesPerFrame = 42 samples below.
            uint syncNumerator = 1;
            uint syncDenominator = 0x3e8;
            this.textBoxLog.Text += " Sync   : " + syncNumerator + "/" + syncDenominator + " sec.\r\n";
            syncTime = (syncNumerator * 1000) / syncDenominator;
            this.textBoxLog.Text += " Title  : ";
            // The VGM header is not read for a title. "なし" is shown, and the dialog supplies the
            // display title.
            string initialValue = "なし";
            titleByte.Clear();
            this.textBoxLog.Text += initialValue + "\r\n\r\n";
            infoByte = new List<byte>();
            infoString = Path.GetFileName(fileNameS98);
            new InputTitleInfo(initialValue).ShowDialog();
            titleByte = infoByte;
            this.textBoxLog.Text += "[表示タイトル]\r\n " + infoString + "\r\n\r\n";
            i = (int) dataOffset;
            this.textBoxLog.Text += "[コンバート開始]\r\n";
            this.fileCnt = 0;
            this.fileAllSize = 0;
            if (!this.checkBoxDivide.Checked)
            {
                this.fileCnt = -1;
            }
            this.CreateFileDivided(fileNameS98, this.fileCnt);
            bool firstWrite = true;
            // Running count of samples not yet emitted as 0xFF frame bytes.
            int samples = 0;
            int samplesPerFrame = 0x2a;
            byte[] buffer = new byte[0x100];
            for (int j = 0; j < 0x100; j++)
            {
                buffer[j] = 0xff;
            }
            List<byte> list = new List<byte>();
            byte num10;
            do
            {
                num10 = this.ToBYTE(ref i);
                // Commands 0x4F and 0x50 are skipped together with their one data byte.
                if (((num10 == 0x4f) || (num10 == 80)))
                {
                    this.ToBYTE(ref i);
                    continue;
                }
                // Commands 0x51 to 0x5F are all treated as one register and value pair, whatever
                // chip the opcode names. They then go through the same filtering, PSG scaling,
                // merging and duplicate dropping as the S98 path.
                if ((num10 >= 0x51) && (num10 <= 0x5f))
                {
                    byte register = this.ToBYTE(ref i);
                    byte value = this.ToBYTE(ref i);
                    if ((register < 0x21) || (register > 0x26))
                    {
                        if (this.checkBoxPSGVol.Checked && (((register >= 8) && (register <= 10)) && (value < 0x10)))
                        {
                            int num13;
                            if (int.TryParse(this.textBoxPSGVol.Text, out num13))
                            {
                                value = (byte) ((value * num13) / 100);
                                if (value > 0x0f)
                                {
                                    value = 15;
                                }
                            }
                        }
                        if (this.checkBoxOptimize.Checked)
                        {
                            // The three-byte lookahead uses the S98 layout. A merge happens only
                            // when the next bytes are 0, register-4 and a value; otherwise the
                            // cursor moves back 3.
                            if ((register >= 0xa4) && (register <= 0xa6))
                            {
                                byte num14 = this.ToBYTE(ref i);
                                byte num15 = this.ToBYTE(ref i);
                                byte num16 = this.ToBYTE(ref i);
                                if ((num14 == 0) && (num15 == (register - 4)))
                                {
                                    list.Add((byte) (register | 0x40));
                                    list.Add(value);
                                    list.Add(num16);
                                    buffer[num15] = num16;
                                }
                                else
                                {
                                    i -= 3;
                                    list.Add(register);
                                    list.Add(value);
                                }
                            }
                            else if (firstWrite || (buffer[register] != value))
                            {
                                firstWrite = false;
                                list.Add(register);
                                list.Add(value);
                            }
                        }
                        else
                        {
                            list.Add(register);
                            list.Add(value);
                        }
                    }
                    buffer[register] = value;
                    continue;
                }
                if ((num10 >= 0xa1) && (num10 <= 0xaf))
                {
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    continue;
                }
                // Data block: the 0x66 marker and the type byte are skipped, then the 32-bit size
                // is read and that many bytes are jumped over.
                if (num10 == 0x67)
                {
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    uint num17 = this.ToDWORD(ref i);
                    i += (int) num17;
                    continue;
                }
                if (num10 == 0x68)
                {
                    this.ToDWORD(ref i);
                    this.ToDWORD(ref i);
                    // The 24-bit size is read and not skipped: the command carries no data of its
                    // own, which comes from an earlier data block.
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    continue;
                }
                // Waits and the end command. The size cap is checked before each of them, so a
                // frame's held writes are either all written or dropped with the file end.
                if (((num10 >= 0x61) && (num10 <= 0x63)) || ((num10 >= 0x70) && (num10 <= 0x7f)) || (num10 == 0x66))
                {
                    // Once the cap is reached, 0xFD is written and the loop ends. Writes still in
                    // list are not written.
                    if (this.checkBoxLimitSize.Checked && int.TryParse(this.textBoxSize.Text, out int sizeCap) && (((this.fileAllSize + this.fs.Length) + list.Count) + 1L) >= sizeCap)
                    {
                        num10 = 0xfd;
                        this.WriteFile(num10, fileNameS98);
                        continue;
                    }
                    // Sample counts: 0x61 reads a 16-bit little-endian count, 0x62 means 735
                    // (0x2DF), 0x63 means 882 (0x372), and 0x70 to 0x7F mean 1 to 16.
                    if (num10 != 0x66)
                    {
                        byte waitLow = 0;
                        byte waitHigh = 0;
                        if (num10 == 0x61)
                        {
                            waitLow = this.ToBYTE(ref i);
                            waitHigh = this.ToBYTE(ref i);
                        }
                        if (num10 == 0x62)
                        {
                            waitLow = 0xdf;
                            waitHigh = 2;
                        }
                        else if (num10 == 0x63)
                        {
                            waitLow = 0x72;
                            waitHigh = 3;
                        }
                        else if ((num10 >= 0x70) && (num10 <= 0x7f))
                        {
                            waitLow = (byte) ((num10 & 15) + 1);
                            waitHigh = 0;
                        }
                        ushort wait = (ushort) (waitLow + (waitHigh * 0x100));
                        // Samples are accumulated and one frame is emitted per 42. For example,
                        // 735 samples flush the held writes and emit 17 0xFF bytes, one per frame,
                        // leaving 21 samples carried over. Writes stay buffered until at least one
                        // frame has passed.
                        samples += wait;
                        if (samples < samplesPerFrame)
                        {
                            continue;
                        }
                        foreach (byte num15 in list)
                        {
                            this.WriteFile(num15, fileNameS98);
                        }
                        list.Clear();
                        while (samples >= samplesPerFrame)
                        {
                            this.WriteFile(0xff, fileNameS98);
                            samples -= samplesPerFrame;
                        }
                        continue;
                    }
                    // For 0x66, 0xFD is written and the loop ends. Writes still held in list are
                    // not written out.
                    num10 = 0xfd;
                    this.WriteFile(num10, fileNameS98);
                    continue;
                }
                // Commands 0x80 to 0x8F have no operand bytes and are skipped without adding to
                // samples.
                if ((num10 >= 0x80) && (num10 <= 0x8f))
                {
                    continue;
                }
                // Skips stream-control commands by their operand size in bytes: 4 for 0x90, 0x91,
                // 0x95 and 0xE0, 5 for 0x92, 10 for 0x93 and 1 for 0x94.
                if ((num10 == 0x90) || (num10 == 0x91) || (num10 == 0x95) || (num10 == 0xe0))
                {
                    this.ToDWORD(ref i);
                    continue;
                }
                if (num10 == 0x92)
                {
                    this.ToBYTE(ref i);
                    this.ToDWORD(ref i);
                    continue;
                }
                if (num10 == 0x93)
                {
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    this.ToDWORD(ref i);
                    this.ToDWORD(ref i);
                    continue;
                }
                if (num10 == 0x94)
                {
                    this.ToBYTE(ref i);
                    continue;
                }
                // Two-byte writes for opcode 0xA0 and 0xB0 to 0xBB, and three-byte writes for 0xC0
                // to 0xC4 and 0xD0 to 0xD4, are skipped and never reach the output.
                if ((num10 == 160) || ((num10 >= 0xb0) && (num10 <= 0xbb)))
                {
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    continue;
                }
                if (((num10 >= 0xc0) && (num10 <= 0xc4)) || ((num10 >= 0xd0) && (num10 <= 0xd4)))
                {
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    this.ToBYTE(ref i);
                    continue;
                }
                // Only the opcode byte is consumed, and parsing goes on from the next byte. The
                // message goes to the console, not to the log box.
                Console.WriteLine("Unknown Command " + String.Format("{0:X} / {1:X}", i, num10));
            }
            while (num10 != 0xfd);
            // Unlike ConvertS98, this method does not remove an empty final split file; ConvertAll
            // does that afterwards.
            this.bw.Close();
            this.fs.Close();
            this.fs.Dispose();
        }

        /// <summary>
        /// Builds the layout and the defaults the conversion reads. The size cap is 245760, the
        /// split size 8192 and the PSG volume 90%, every checkbox starts checked and "reformat" is
        /// the chosen drop mode. The two TextChanged handlers keep the hex labels in step with the
        /// size boxes.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(MGOPN.MainForm));
            this.textBoxSize = new TextBox();
            this.labelSizeHex = new Label();
            this.checkBoxLimitSize = new CheckBox();
            this.checkBoxOptimize = new CheckBox();
            this.checkBoxDivide = new CheckBox();
            this.labelDivide = new Label();
            this.textBoxDivide = new TextBox();
            this.checkBoxPSGVol = new CheckBox();
            this.textBoxPSGVol = new TextBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.textBoxLog = new TextBox();
            this.textBoxDiskImage = new TextBox();
            this.buttonNewDiskImage = new Button();
            this.checkBoxAddImage = new CheckBox();
            this.groupBox2 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.checkBoxDeleteTmpFolder = new CheckBox();
            this.checkBoxDeleteDivBinary = new CheckBox();
            this.buttonSelectDiskImage = new Button();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.radioButtonFormatImage = new RadioButton();
            this.radioButtonAddImage = new RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.textBoxSize.Location = new Point(150, 0xb3);
            this.textBoxSize.MaxLength = 8;
            this.textBoxSize.Name = "textBoxSize";
            this.textBoxSize.Size = new Size(0x47, 0x13);
            this.textBoxSize.TabIndex = 8;
            this.textBoxSize.Text = "245760";
            this.textBoxSize.TextAlign = HorizontalAlignment.Right;
            this.textBoxSize.TextChanged += new EventHandler(this.textBoxSize_TextChanged);
            this.labelSizeHex.AutoSize = true;
            this.labelSizeHex.Location = new Point(0xe3, 0xb6);
            this.labelSizeHex.Name = "labelSizeHex";
            this.labelSizeHex.Size = new Size(0x39, 12);
            this.labelSizeHex.TabIndex = 10;
            this.labelSizeHex.Text = "(0x3C000)";
            this.checkBoxLimitSize.AutoSize = true;
            this.checkBoxLimitSize.Checked = true;
            this.checkBoxLimitSize.CheckState = CheckState.Checked;
            this.checkBoxLimitSize.Location = new Point(0x15, 0xb5);
            this.checkBoxLimitSize.Name = "checkBoxLimitSize";
            this.checkBoxLimitSize.Size = new Size(0x7b, 0x10);
            this.checkBoxLimitSize.TabIndex = 7;
            this.checkBoxLimitSize.Text = "最大バイナリーサイズ";
            this.checkBoxLimitSize.UseVisualStyleBackColor = true;
            this.checkBoxOptimize.AutoSize = true;
            this.checkBoxOptimize.Checked = true;
            this.checkBoxOptimize.CheckState = CheckState.Checked;
            this.checkBoxOptimize.Location = new Point(0x15, 0x9f);
            this.checkBoxOptimize.Name = "checkBoxOptimize";
            this.checkBoxOptimize.Size = new Size(0x9d, 0x10);
            this.checkBoxOptimize.TabIndex = 6;
            this.checkBoxOptimize.Text = "ファイルをなるべく最小化する";
            this.checkBoxOptimize.UseVisualStyleBackColor = true;
            this.checkBoxDivide.AutoSize = true;
            this.checkBoxDivide.Checked = true;
            this.checkBoxDivide.CheckState = CheckState.Checked;
            this.checkBoxDivide.Location = new Point(0x15, 0xcb);
            this.checkBoxDivide.Name = "checkBoxDivide";
            this.checkBoxDivide.Size = new Size(0x73, 0x10);
            this.checkBoxDivide.TabIndex = 9;
            this.checkBoxDivide.Text = "複数ファイルに分割";
            this.checkBoxDivide.UseVisualStyleBackColor = true;
            this.labelDivide.AutoSize = true;
            this.labelDivide.Location = new Point(0xe3, 0xcc);
            this.labelDivide.Name = "labelDivide";
            this.labelDivide.Size = new Size(0x31, 12);
            this.labelDivide.TabIndex = 14;
            this.labelDivide.Text = "(0x2000)";
            this.textBoxDivide.Location = new Point(150, 0xc9);
            this.textBoxDivide.MaxLength = 8;
            this.textBoxDivide.Name = "textBoxDivide";
            this.textBoxDivide.Size = new Size(0x47, 0x13);
            this.textBoxDivide.TabIndex = 10;
            this.textBoxDivide.Text = "8192";
            this.textBoxDivide.TextAlign = HorizontalAlignment.Right;
            this.textBoxDivide.TextChanged += new EventHandler(this.textBoxDivide_TextChanged);
            this.checkBoxPSGVol.AutoSize = true;
            this.checkBoxPSGVol.Checked = true;
            this.checkBoxPSGVol.CheckState = CheckState.Checked;
            this.checkBoxPSGVol.Location = new Point(0x15, 0xe1);
            this.checkBoxPSGVol.Name = "checkBoxPSGVol";
            this.checkBoxPSGVol.Size = new Size(0x73, 0x10);
            this.checkBoxPSGVol.TabIndex = 11;
            this.checkBoxPSGVol.Text = "PSGボリューム調整";
            this.checkBoxPSGVol.UseVisualStyleBackColor = true;
            this.textBoxPSGVol.Location = new Point(150, 0xdf);
            this.textBoxPSGVol.MaxLength = 8;
            this.textBoxPSGVol.Name = "textBoxPSGVol";
            this.textBoxPSGVol.Size = new Size(0x47, 0x13);
            this.textBoxPSGVol.TabIndex = 12;
            this.textBoxPSGVol.Text = "90";
            this.textBoxPSGVol.TextAlign = HorizontalAlignment.Right;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0xe3, 0xe2);
            this.label4.Name = "label4";
            this.label4.Size = new Size(11, 12);
            this.label4.TabIndex = 0x12;
            this.label4.Text = "%";
            this.label5.AutoSize = true;
            this.label5.Font = new Font("MS UI Gothic", 9f, FontStyle.Bold, GraphicsUnit.Point, 0x80);
            this.label5.Location = new Point(20, 20);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x146, 12);
            this.label5.TabIndex = 0x13;
            this.label5.Text = "オプションを指定後、S98ファイルをドラッグ＆ドロップしてください";
            this.textBoxLog.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxLog.Font = new Font("ＭＳ ゴシック", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x80);
            this.textBoxLog.Location = new Point(0x16, 0x13b);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = ScrollBars.Vertical;
            this.textBoxLog.Size = new Size(540, 0x17a);
            this.textBoxLog.TabIndex = 20;
            this.textBoxDiskImage.Location = new Point(0x26, 50);
            this.textBoxDiskImage.Name = "textBoxDiskImage";
            this.textBoxDiskImage.Size = new Size(0x1e7, 0x13);
            this.textBoxDiskImage.TabIndex = 3;
            this.buttonNewDiskImage.Location = new Point(0x19d, 0x18);
            this.buttonNewDiskImage.Name = "buttonNewDiskImage";
            this.buttonNewDiskImage.Size = new Size(0x70, 0x16);
            this.buttonNewDiskImage.TabIndex = 2;
            this.buttonNewDiskImage.Text = "新規イメージ作成";
            this.buttonNewDiskImage.UseVisualStyleBackColor = true;
            this.buttonNewDiskImage.Click += new EventHandler(this.buttonNewDiskImage_Click);
            this.checkBoxAddImage.AutoSize = true;
            this.checkBoxAddImage.Checked = true;
            this.checkBoxAddImage.CheckState = CheckState.Checked;
            this.checkBoxAddImage.Location = new Point(0x15, 0x1c);
            this.checkBoxAddImage.Name = "checkBoxAddImage";
            this.checkBoxAddImage.Size = new Size(0x114, 0x10);
            this.checkBoxAddImage.TabIndex = 0;
            this.checkBoxAddImage.Text = "演奏データファイルを以下のディスクイメージに書き込む";
            this.checkBoxAddImage.UseVisualStyleBackColor = true;
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.buttonSelectDiskImage);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.groupBox1);
            this.groupBox2.Controls.Add(this.buttonNewDiskImage);
            this.groupBox2.Controls.Add(this.checkBoxAddImage);
            this.groupBox2.Controls.Add(this.textBoxSize);
            this.groupBox2.Controls.Add(this.textBoxDiskImage);
            this.groupBox2.Controls.Add(this.labelSizeHex);
            this.groupBox2.Controls.Add(this.checkBoxLimitSize);
            this.groupBox2.Controls.Add(this.checkBoxOptimize);
            this.groupBox2.Controls.Add(this.textBoxDivide);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.labelDivide);
            this.groupBox2.Controls.Add(this.checkBoxPSGVol);
            this.groupBox2.Controls.Add(this.checkBoxDivide);
            this.groupBox2.Controls.Add(this.textBoxPSGVol);
            this.groupBox2.Location = new Point(0x16, 0x37);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(540, 0xfe);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "オプション";
            this.groupBox3.Controls.Add(this.checkBoxDeleteTmpFolder);
            this.groupBox3.Controls.Add(this.checkBoxDeleteDivBinary);
            this.groupBox3.Location = new Point(0x11a, 0x4b);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(0xf3, 0x45);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "イメージ作成後";
            this.checkBoxDeleteTmpFolder.AutoSize = true;
            this.checkBoxDeleteTmpFolder.Checked = true;
            this.checkBoxDeleteTmpFolder.CheckState = CheckState.Checked;
            this.checkBoxDeleteTmpFolder.Location = new Point(15, 0x29);
            this.checkBoxDeleteTmpFolder.Name = "checkBoxDeleteTmpFolder";
            this.checkBoxDeleteTmpFolder.Size = new Size(0xb8, 0x10);
            this.checkBoxDeleteTmpFolder.TabIndex = 1;
            this.checkBoxDeleteTmpFolder.Text = "イメージ用一時フォルダを削除する";
            this.checkBoxDeleteTmpFolder.UseVisualStyleBackColor = true;
            this.checkBoxDeleteDivBinary.AutoSize = true;
            this.checkBoxDeleteDivBinary.Checked = true;
            this.checkBoxDeleteDivBinary.CheckState = CheckState.Checked;
            this.checkBoxDeleteDivBinary.Location = new Point(15, 0x13);
            this.checkBoxDeleteDivBinary.Name = "checkBoxDeleteDivBinary";
            this.checkBoxDeleteDivBinary.Size = new Size(0x86, 0x10);
            this.checkBoxDeleteDivBinary.TabIndex = 0;
            this.checkBoxDeleteDivBinary.Text = "中間ファイルを削除する";
            this.checkBoxDeleteDivBinary.UseVisualStyleBackColor = true;
            this.buttonSelectDiskImage.Location = new Point(0x12b, 0x18);
            this.buttonSelectDiskImage.Name = "buttonSelectDiskImage";
            this.buttonSelectDiskImage.Size = new Size(0x6c, 0x16);
            this.buttonSelectDiskImage.TabIndex = 1;
            this.buttonSelectDiskImage.Text = "イメージ選択";
            this.buttonSelectDiskImage.UseVisualStyleBackColor = true;
            this.buttonSelectDiskImage.Click += new EventHandler(this.buttonSelectDiskImage_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x129, 0xcc);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0xe4, 12);
            this.label1.TabIndex = 30;
            this.label1.Text = "※分割しない場合は専用のドライバが必要です";
            this.groupBox1.Controls.Add(this.radioButtonFormatImage);
            this.groupBox1.Controls.Add(this.radioButtonAddImage);
            this.groupBox1.Location = new Point(0x26, 0x4b);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0xee, 0x45);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ドラッグ＆ドロップ時";
            this.radioButtonFormatImage.AutoSize = true;
            this.radioButtonFormatImage.Checked = true;
            this.radioButtonFormatImage.Location = new Point(15, 0x12);
            this.radioButtonFormatImage.Name = "radioButtonFormatImage";
            this.radioButtonFormatImage.Size = new Size(0x92, 0x10);
            this.radioButtonFormatImage.TabIndex = 0;
            this.radioButtonFormatImage.TabStop = true;
            this.radioButtonFormatImage.Text = "再フォーマットして書き込む";
            this.radioButtonFormatImage.UseVisualStyleBackColor = true;
            this.radioButtonAddImage.AutoSize = true;
            this.radioButtonAddImage.Location = new Point(15, 40);
            this.radioButtonAddImage.Name = "radioButtonAddImage";
            this.radioButtonAddImage.Size = new Size(0x88, 0x10);
            this.radioButtonAddImage.TabIndex = 1;
            this.radioButtonAddImage.Text = "既存イメージに追記する";
            this.radioButtonAddImage.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x245, 0x2c1);
            base.Controls.Add(this.groupBox2);
            base.Controls.Add(this.textBoxLog);
            base.Controls.Add(this.label5);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "MainForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MarugotoOPN";
            base.DragDrop += new DragEventHandler(this.MainForm_DragDrop);
            base.DragEnter += new DragEventHandler(this.MainForm_DragEnter);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Runs the whole batch for a drop. When image writing is on, it checks that the image
        /// exists, rebuilds the temporary folder, starts flist.txt and can reformat the image. It
        /// then clears the log, converts each dropped file in order and can delete the folder at
        /// the end.
        /// </summary>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (this.checkBoxAddImage.Checked)
                {
                    if (!File.Exists(this.textBoxDiskImage.Text))
                    {
                        MessageBox.Show("演奏データを保存するディスクイメージを指定してください", "警告", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    diskImageFile = this.textBoxDiskImage.Text;
                    // The temporary folder sits next to the image. For example, C:\x\disk.d88 uses
                    // C:\x\disk.files.
                    diskImageDir = Path.GetDirectoryName(diskImageFile) + @"\" + Path.GetFileNameWithoutExtension(diskImageFile) + ".files";
                    if (Directory.Exists(diskImageDir))
                    {
                        try
                        {
                            Directory.Delete(diskImageDir, true);
                        }
                        catch (IOException)
                        {
                        }
                    }
                    // CreateDirectory is called again until the folder is reported to exist, and a
                    // failed delete above is ignored.
                    while (!Directory.Exists(diskImageDir))
                    {
                        Directory.CreateDirectory(diskImageDir);
                    }
                    // Starts flist.txt with a "mgo list" line. ConvertAll appends one three-record
                    // entry per converted file.
                    StreamWriter writer = new StreamWriter(diskImageDir + @"\flist.txt", false, Encoding.ASCII);
                    writer.WriteLine("mgo list");
                    writer.Close();
                    if (this.radioButtonFormatImage.Checked)
                    {
                        FileInfo info = new FileInfo(diskImageFile);
                        bool switch1D = false;
                        // Images smaller than 348848 bytes are reformatted as 1D rather than 1DD,
                        // with the player and the selector.
                        if (info.Length < 348848L)
                        {
                            switch1D = true;
                        }
                        NewDiskImage.FormatDiskImage(diskImageFile, switch1D, true, true);
                    }
                }
                this.textBoxLog.Text = "";
                // Files that no longer exist are skipped. Conversion also runs with image writing
                // off, and then only the .bin files are produced.
                foreach (string fileName in (string[]) e.Data.GetData(DataFormats.FileDrop))
                {
                    if (this.ReadS98(fileName))
                    {
                        this.ConvertAll(fileName);
                    }
                }
                // With image writing off, diskImageDir keeps its value from an earlier drop or
                // stays null. Directory.Exists returns false for null, so nothing is deleted.
                if (this.checkBoxDeleteTmpFolder.Checked && Directory.Exists(diskImageDir))
                {
                    try
                    {
                        Directory.Delete(diskImageDir, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            // Any dragged data is accepted here. The drop handler acts only on file lists.
            e.Effect = DragDropEffects.All;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the whole file into byteData whatever its format, and returns false only when the
        /// path does not exist. ConvertAll checks the header later.
        /// </summary>
        private bool ReadS98(string fileNameS98)
        {
            if (File.Exists(fileNameS98))
            {
                FileInfo info = new FileInfo(fileNameS98);
                BinaryReader reader = new BinaryReader(File.Open(fileNameS98, FileMode.Open));
                this.byteData = new byte[info.Length];
                this.byteData = reader.ReadBytes((int) info.Length);
                reader.Close();
                return true;
            }
            return false;
        }

        private byte ToBYTE(ref int i)
        {
            // The cursor advances by one. An index past the end of byteData throws
            // IndexOutOfRangeException.
            byte num = this.byteData[i];
            i++;
            return num;
        }

        /// <summary>
        /// Reads four bytes little-endian and advances the cursor by 4. For example, 10 27 00 00
        /// gives 0x2710 = 10000.
        /// </summary>
        private uint ToDWORD(ref int i)
        {
            uint num = (uint)((this.byteData[i] | (this.byteData[i + 1] << 8)) | (this.byteData[i + 2] << 0x10));
            num |= (uint)this.byteData[i + 3] << 24;
            i += 4;
            return num;
        }

        /// <summary>
        /// Every output byte passes through here. With splitting on and a numeric size, the file is
        /// closed as soon as its length reaches the size, and the next numbered file opens. Because
        /// each call writes one byte, a closed file holds exactly the size, for example 8192 bytes,
        /// and fileAllSize grows by that amount. A non-numeric size turns splitting off.
        /// </summary>
        private void WriteFile(byte dat, string fileNameS98)
        {
            this.bw.Write(dat);
            if (this.checkBoxDivide.Checked)
            {
                int num;
                if (int.TryParse(this.textBoxDivide.Text, out num) && (this.fs.Length >= num))
                {
                    this.bw.Close();
                    this.fs.Close();
                    this.fs.Dispose();
                    this.fileCnt++;
                    this.fileAllSize += num;
                    this.CreateFileDivided(fileNameS98, this.fileCnt);
                }
            }
        }

        private void textBoxDivide_TextChanged(object sender, EventArgs e)
        {
            int num;
            if (int.TryParse(this.textBoxDivide.Text, out num))
            {
                // Shows the split size in hex, so 8192 gives "(0x2000)". Text that does not parse
                // shows "(0x0)".
                this.labelDivide.Text = String.Format("(0x{0:X})", num);
            }
            else
            {
                this.labelDivide.Text = "(0x0)";
            }
        }

        private void textBoxSize_TextChanged(object sender, EventArgs e)
        {
            int num;
            if (int.TryParse(this.textBoxSize.Text, out num))
            {
                // Shows the size cap in hex, so 245760 gives "(0x3C000)". Text that does not parse
                // shows "(0x0)".
                this.labelSizeHex.Text = String.Format("(0x{0:X})", num);
            }
            else
            {
                this.labelSizeHex.Text = "(0x0)";
            }
        }

        /// <summary>
        /// One 16-byte S98 device entry, filled from four consecutive little-endian dwords in
        /// header order.
        /// </summary>
        public struct DeviceInfo
        {
            public uint deviceType;
            public uint clock;
            public uint pan;
            public uint reserve;
        }
    }
}
