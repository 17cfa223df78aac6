/*
 * Shows a dialog that asks for a selector title, turns the typed text into a byte list and returns
 * both through static fields on MainForm. On load it shows MainForm.infoString as the file name,
 * and the click handler later overwrites that same field with the typed text. Each character
 * becomes one or two bytes through ordered table lookups.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MGOPN {
	public partial class InputTitleInfo : Form {
		public string titleInfo;

		/// <summary>
		/// ttl is kept in titleInfo and shown as the tag info label on load.
		/// </summary>
		public InputTitleInfo(string ttl) {
			InitializeComponent();
			this.titleInfo = ttl;
		}

		# region イベントハンドラ
		private void buttonDecide_Click(object sender, EventArgs e) {
			var str = this.textBoxTitleInfo.Text;
			var list = new List<byte>();
			for (int i = 0; i < str.Length; i++) {
				int ind = str[i];
				// Characters with codes below 255 pass through as a single byte of their own
				// value.
				if (ind < 255) {
					list.Add((byte)ind);
					Console.Write(ind.ToString()+",");
				} else {
					// Tables are tried in order and the first match wins, so a full-width space
					// always gives 0x20; a character found in no table adds nothing. Example: 大 is
					// index 0 in its table, giving 0x14 then 0x4D.
					if((ind="月火水木金土日年円時分秒百千万π".IndexOf(str[i]))>=0){
						list.Add(0x14);
						list.Add((byte)(ind+0x31));
					}else if((ind="大中小".IndexOf(str[i]))>=0){
						list.Add(0x14);
						list.Add((byte)(ind+0x4D));
					}else if((ind="　！”＃＄％＆’（）＊＋，－．／０１２３４５６７８９：；＜＝＞？".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0x20));
					}else if((ind="＠ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺ［￥］＾＿".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0x40));
					}else if((ind="　ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚ｛｜｝～　".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0x60));
					}else if((ind="♠♥♣♦○●をぁぃぅぇぉゃゅょっ　あいうえおかきくけこさしすせそ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0x80));
					}else if((ind="　。「」、・ヲァィゥェォャュョッ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xA0));
					}else if((ind="ーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xB0));
					}else if((ind="たちつてとなにぬねのはひふへほまみむめもやゆよらりるれろわん".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xE0));
					}else if((ind="がぎぐげござじずぜぞ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0x96));
						list.Add(0xDE);
					}else if((ind="だぢづでど".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xE0));
						list.Add(0xDE);
					}else if((ind="ばびぶべぼ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xEA));
						list.Add(0xDE);
					}else if((ind="ぱぴぷぺぽ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xEA));
						list.Add(0xDF);
					}else if((ind="ガギグゲゴザジズゼゾダヂヅデド".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xb6));
						list.Add(0xDE);
					}else if((ind="バビブベボ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xCA));
						list.Add(0xDE);
					}else if((ind="パピプペポ".IndexOf(str[i]))>=0){
						list.Add((byte)(ind+0xCA));
						list.Add(0xDF);
					}
				}
			}
			// The results go back through static fields, and Dispose then closes the dialog.
			MainForm.infoByte=list;
			MainForm.infoString=str;
			Dispose();
		}
		# endregion

		private void InputTitleInfo_Load(object sender, EventArgs e) {
			this.Activate();
			this.labelFileName.Text="ファイル名："+MainForm.infoString;
			this.labelTagInfo.Text = "タグ情報：" + this.titleInfo;
			this.ActiveControl=textBoxTitleInfo;
			this.AcceptButton=buttonDecide;
		}
	}
}
