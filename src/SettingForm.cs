/*
 * Dialog that asks for the download folder and keeps the answer in a static field read by all
 * callers through DirPath. It opens with the last accepted folder, or My Pictures at first, and
 * CancelFlag tells whether OK closed it.
 */
using System;
using System.Windows.Forms;

namespace PhotoCatcher
{
	/// <summary>
	/// ダウンロードフォルダの設定ダイアログ
	/// </summary>
	public class SettingForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelDir;
		private System.Windows.Forms.TextBox textBoxDir;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private static string dirPath;      //ダウンロードフォルダ(未設定はnull)
		/// <summary>
		/// Cancel, Escape or closing the window leave it true; only buttonOK_Click clears it.
		/// </summary>
		public bool CancelFlag = true;      //[OK]以外で閉じた時はtrue

		public SettingForm()
		{
			InitializeComponent();

			//前回のフォルダ、初回はMyPictures
			textBoxDir.Text = (dirPath != null) ? dirPath : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		}

		/// <summary>
		/// ダウンロードフォルダ(未設定はnull)
		/// </summary>
		public static string DirPath()
		{
			return dirPath;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			dirPath = textBoxDir.Text;
			CancelFlag = false;
			this.Close();
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.labelDir = new System.Windows.Forms.Label();
			this.textBoxDir = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelDir
			// 
			this.labelDir.Location = new System.Drawing.Point(12, 12);
			this.labelDir.Name = "labelDir";
			this.labelDir.Size = new System.Drawing.Size(360, 18);
			this.labelDir.TabIndex = 0;
			this.labelDir.Text = "ダウンロードフォルダ";
			// 
			// textBoxDir
			// 
			this.textBoxDir.Location = new System.Drawing.Point(12, 34);
			this.textBoxDir.Name = "textBoxDir";
			this.textBoxDir.Size = new System.Drawing.Size(360, 19);
			this.textBoxDir.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(216, 66);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(297, 66);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "キャンセル";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// SettingForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 101);
			this.Controls.Add(this.labelDir);
			this.Controls.Add(this.textBoxDir);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ダウンロード設定";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
