namespace MGOPN {
	partial class InputTitleInfo {
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージド リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputTitleInfo));
			this.textBoxTitleInfo = new System.Windows.Forms.TextBox();
			this.buttonDecide = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.labelFileName = new System.Windows.Forms.Label();
			this.labelTagInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxTitleInfo
			// 
			this.textBoxTitleInfo.Location = new System.Drawing.Point(14, 112);
			this.textBoxTitleInfo.MaxLength = 39;
			this.textBoxTitleInfo.Name = "textBoxTitleInfo";
			this.textBoxTitleInfo.Size = new System.Drawing.Size(389, 19);
			this.textBoxTitleInfo.TabIndex = 0;
			// 
			// buttonDecide
			// 
			this.buttonDecide.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonDecide.Location = new System.Drawing.Point(292, 137);
			this.buttonDecide.Name = "buttonDecide";
			this.buttonDecide.Size = new System.Drawing.Size(111, 22);
			this.buttonDecide.TabIndex = 1;
			this.buttonDecide.Text = "決定";
			this.buttonDecide.UseVisualStyleBackColor = true;
			this.buttonDecide.Click += new System.EventHandler(this.buttonDecide_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 97);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(372, 12);
			this.label1.TabIndex = 2;
			this.label1.Text = "セレクターに表示するためのタイトルを入力してください（英数・ひらがな・カタカナ）";
			// 
			// labelFileName
			// 
			this.labelFileName.AutoSize = true;
			this.labelFileName.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelFileName.Location = new System.Drawing.Point(12, 19);
			this.labelFileName.Name = "labelFileName";
			this.labelFileName.Size = new System.Drawing.Size(56, 12);
			this.labelFileName.TabIndex = 3;
			this.labelFileName.Text = "ファイル名";
			// 
			// labelTagInfo
			// 
			this.labelTagInfo.AutoSize = true;
			this.labelTagInfo.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelTagInfo.Location = new System.Drawing.Point(18, 40);
			this.labelTagInfo.Name = "labelTagInfo";
			this.labelTagInfo.Size = new System.Drawing.Size(50, 12);
			this.labelTagInfo.TabIndex = 4;
			this.labelTagInfo.Text = "タグ情報";
			// 
			// InputTitleInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(415, 177);
			this.ControlBox = false;
			this.Controls.Add(this.labelTagInfo);
			this.Controls.Add(this.labelFileName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonDecide);
			this.Controls.Add(this.textBoxTitleInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputTitleInfo";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "タイトル入力";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.InputTitleInfo_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox textBoxTitleInfo;
		private System.Windows.Forms.Button buttonDecide;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelFileName;
		private System.Windows.Forms.Label labelTagInfo;
	}
}
