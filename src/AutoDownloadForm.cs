/*
 * Lets the user list keywords in a grid, choose size and extension filters, and download every
 * matching image for each keyword on a background thread. buttonStart_Click gathers the non-empty
 * keyword rows with their grid indexes, asks for the download folder, copies the checked filters
 * into fields and starts autoDownload. The worker gathers all result pages for a keyword, then
 * saves each hit and reports progress through updateRow, which hands the grid update to the UI
 * thread. The shared working flag is the only stop signal: Stop, closing the form or a failed UI
 * update clear it, and every loop checks it between pages and files.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using PhotoCatcher.AutoDownloader;

namespace PhotoCatcher
{
	/// <summary>
	/// 自動一括ダウンロード
	/// </summary>
	public class AutoDownloadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGridView dataGridViewKeyword;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnKeyword;
		private PhotoCatcher.AutoDownloader.DataGridViewProgressBarColumn ColumnProgress;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnCount;
		private System.Windows.Forms.GroupBox groupBoxSize;
		private System.Windows.Forms.CheckedListBox checkedListBoxSize;
		private System.Windows.Forms.GroupBox groupBoxExtension;
		private System.Windows.Forms.CheckedListBox checkedListBoxExtension;
		private System.Windows.Forms.Button buttonStart;
		private System.Windows.Forms.Button buttonStop;

		private bool working;                       //一括DL中フラグ
		private System.Threading.Thread download;   //一括DLスレッド
		/// <summary>
		/// Grid row index for the keyword at the same position in keywords, so skipped empty rows
		/// in between still send progress to the right row.
		/// </summary>
		private ArrayList rowIndexes;               //DLする行
		private ArrayList keywords;                 //DLするキーワード
		private string[] sizes;                     //サイズ指定
		private string[] extensions;                //拡張子指定

		public AutoDownloadForm()
		{
			InitializeComponent();

			//サイズ・拡張子は全てチェック
			for (int i = 0; i < checkedListBoxSize.Items.Count; i++) checkedListBoxSize.SetItemChecked(i, true);
			for (int i = 0; i < checkedListBoxExtension.Items.Count; i++) checkedListBoxExtension.SetItemChecked(i, true);

			//最後に検索したキーワード
			if (Form1.getkeyword() != null && Form1.getkeyword() != "")
			{
				dataGridViewKeyword.Rows.Add(Form1.getkeyword());
			}
		}

		/// <summary>
		/// 一括DLスレッドの起動
		/// </summary>
		private void buttonStart_Click(object sender, System.EventArgs e)
		{
			if (download != null && download.IsAlive) return;

			rowIndexes = new ArrayList();
			keywords = new ArrayList();
			// Rows with no text, including the grid's blank entry row, are skipped; rows "flower",
			// "", "sky" give rowIndexes 0 and 2 and keywords "flower" and "sky".
			foreach (DataGridViewRow row in dataGridViewKeyword.Rows)
			{
				object keyword = row.Cells[0].Value;
				if (keyword != null && keyword.ToString() != "")
				{
					rowIndexes.Add(row.Index);
					keywords.Add(keyword.ToString());
				}
			}
			if (keywords.Count == 0)
			{
				MessageBox.Show("キーワードを入力して下さい", "ERROR");
				return;
			}

			SettingForm settingForm = new SettingForm();
			settingForm.ShowDialog();
			settingForm.Dispose();
			// CancelFlag is a plain field, so it can still be read after Dispose; it is false only
			// when OK closed the dialog.
			if (settingForm.CancelFlag == true)
			{
				return;
			}

			sizes = checkedItems(checkedListBoxSize);
			extensions = checkedItems(checkedListBoxExtension);
			working = true;
			download = new Thread(new ThreadStart(this.autoDownload));
			download.Name = "AutoDownload";
			download.IsBackground = true;
			download.Start();
		}

		private static string[] checkedItems(CheckedListBox list)
		{
			// With nothing checked this is an empty array and the run still starts; the searcher
			// then finds nothing.
			string[] ret = new string[list.CheckedItems.Count];
			list.CheckedItems.CopyTo(ret, 0);
			return ret;
		}

		/// <summary>
		/// 一括DLの停止(DL中のファイルの後で止まる)
		/// </summary>
		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			working = false;
		}

		private void AutoDownloadForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			working = false;
		}

		/// <summary>
		/// 一括DLスレッド:キーワード毎に全ページの画像を集めてDLフォルダへ
		/// </summary>
		private void autoDownload()
		{
			for (int k = 0; k < keywords.Count && working; k++)
			{
				int rowIndex = (int)rowIndexes[k];
				// A new searcher per keyword restarts paging at the first page; the do-while
				// always fetches that first page, and every page is gathered before any download
				// begins.
				AutoSearcher searcher = new AutoSearcher(sizes, extensions);
				ArrayList hits = new ArrayList();
				do
				{
					hits.AddRange(searcher.GetImages((string)keywords[k]));
				} while (working && searcher.MoveNext());

				int saved = 0;
				// Sets the bar's range to the hit count before downloading; with zero hits Maximum
				// is 0 and the cell draws no bar.
				updateRow(rowIndex, hits.Count, 0, saved);
				for (int i = 0; i < hits.Count && working; i++)
				{
					if (PhotoCatcher.Downloader.Downloader.URLDownloadToFolder(((WebImageDL)hits[i]).LargeImageURL, SettingForm.DirPath()))
					{
						saved++;
					}
					// Reported after every attempt, saved or not, so the bar counts attempts and
					// the count column counts successes; 8 hits with one failure end at 8 and 7.
					updateRow(rowIndex, hits.Count, i + 1, saved);
				}
			}
			working = false;
		}

		/// <summary>
		/// 行の進捗バーと保存件数の表示
		/// </summary>
		private delegate void updateRowDelegate(int rowIndex, int maximum, int done, int saved);
		private void updateRow(int rowIndex, int maximum, int done, int saved)
		{
			try
			{
				if (this.InvokeRequired)
				{
					// Invoke blocks the worker until the UI thread has applied the update, so
					// updates arrive in order.
					this.Invoke(new updateRowDelegate(updateRow), new object[] { rowIndex, maximum, done, saved });
				}
				else
				{
					DataGridViewRow row = dataGridViewKeyword.Rows[rowIndex];
					((DataGridViewProgressBarCell)row.Cells[1]).Maximum = maximum;
					row.Cells[1].Value = done;
					row.Cells[2].Value = saved;
				}
			}
			catch
			{
				//フォームが閉じられた時など
				working = false;
			}
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.dataGridViewKeyword = new System.Windows.Forms.DataGridView();
			this.ColumnKeyword = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnProgress = new PhotoCatcher.AutoDownloader.DataGridViewProgressBarColumn();
			this.ColumnCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.groupBoxSize = new System.Windows.Forms.GroupBox();
			this.checkedListBoxSize = new System.Windows.Forms.CheckedListBox();
			this.groupBoxExtension = new System.Windows.Forms.GroupBox();
			this.checkedListBoxExtension = new System.Windows.Forms.CheckedListBox();
			this.buttonStart = new System.Windows.Forms.Button();
			this.buttonStop = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewKeyword)).BeginInit();
			this.groupBoxSize.SuspendLayout();
			this.groupBoxExtension.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataGridViewKeyword
			// 
			this.dataGridViewKeyword.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.ColumnKeyword,
				this.ColumnProgress,
				this.ColumnCount});
			this.dataGridViewKeyword.Location = new System.Drawing.Point(8, 8);
			this.dataGridViewKeyword.Name = "dataGridViewKeyword";
			this.dataGridViewKeyword.RowTemplate.Height = 21;
			this.dataGridViewKeyword.Size = new System.Drawing.Size(456, 200);
			this.dataGridViewKeyword.TabIndex = 0;
			// 
			// ColumnKeyword
			// 
			this.ColumnKeyword.HeaderText = "キーワード";
			this.ColumnKeyword.Name = "ColumnKeyword";
			this.ColumnKeyword.Width = 150;
			// 
			// ColumnProgress
			// 
			this.ColumnProgress.HeaderText = "進捗";
			this.ColumnProgress.Name = "ColumnProgress";
			this.ColumnProgress.ReadOnly = true;
			this.ColumnProgress.Width = 180;
			// 
			// ColumnCount
			// 
			this.ColumnCount.HeaderText = "件数";
			this.ColumnCount.Name = "ColumnCount";
			this.ColumnCount.ReadOnly = true;
			this.ColumnCount.Width = 60;
			// 
			// groupBoxSize
			// 
			this.groupBoxSize.Controls.Add(this.checkedListBoxSize);
			this.groupBoxSize.Location = new System.Drawing.Point(8, 216);
			this.groupBoxSize.Name = "groupBoxSize";
			this.groupBoxSize.Size = new System.Drawing.Size(224, 84);
			this.groupBoxSize.TabIndex = 1;
			this.groupBoxSize.TabStop = false;
			this.groupBoxSize.Text = "サイズ";
			// 
			// checkedListBoxSize
			// 
			this.checkedListBoxSize.CheckOnClick = true;
			this.checkedListBoxSize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkedListBoxSize.Items.AddRange(new object[] {
				"all",
				"icon",
				"small",
				"large",
				"xlarge",
				"xxlarge"});
			this.checkedListBoxSize.ColumnWidth = 70;
			this.checkedListBoxSize.MultiColumn = true;
			this.checkedListBoxSize.Name = "checkedListBoxSize";
			this.checkedListBoxSize.TabIndex = 0;
			// 
			// groupBoxExtension
			// 
			this.groupBoxExtension.Controls.Add(this.checkedListBoxExtension);
			this.groupBoxExtension.Location = new System.Drawing.Point(240, 216);
			this.groupBoxExtension.Name = "groupBoxExtension";
			this.groupBoxExtension.Size = new System.Drawing.Size(224, 84);
			this.groupBoxExtension.TabIndex = 2;
			this.groupBoxExtension.TabStop = false;
			this.groupBoxExtension.Text = "拡張子";
			// 
			// checkedListBoxExtension
			// 
			this.checkedListBoxExtension.CheckOnClick = true;
			this.checkedListBoxExtension.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkedListBoxExtension.Items.AddRange(new object[] {
				"Jpeg",
				"Gif",
				"Png",
				"Bmp",
				"Tiff"});
			this.checkedListBoxExtension.ColumnWidth = 70;
			this.checkedListBoxExtension.MultiColumn = true;
			this.checkedListBoxExtension.Name = "checkedListBoxExtension";
			this.checkedListBoxExtension.TabIndex = 0;
			// 
			// buttonStart
			// 
			this.buttonStart.Location = new System.Drawing.Point(308, 308);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(75, 23);
			this.buttonStart.TabIndex = 3;
			this.buttonStart.Text = "START";
			this.buttonStart.UseVisualStyleBackColor = true;
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// buttonStop
			// 
			this.buttonStop.Location = new System.Drawing.Point(389, 308);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(75, 23);
			this.buttonStop.TabIndex = 4;
			this.buttonStop.Text = "STOP";
			this.buttonStop.UseVisualStyleBackColor = true;
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// AutoDownloadForm
			// 
			this.ClientSize = new System.Drawing.Size(472, 339);
			this.Controls.Add(this.dataGridViewKeyword);
			this.Controls.Add(this.groupBoxSize);
			this.Controls.Add(this.groupBoxExtension);
			this.Controls.Add(this.buttonStart);
			this.Controls.Add(this.buttonStop);
			this.Name = "AutoDownloadForm";
			this.Text = "自動一括ダウンロード";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AutoDownloadForm_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewKeyword)).EndInit();
			this.groupBoxSize.ResumeLayout(false);
			this.groupBoxExtension.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
