/*
 * Runs the main window of an image search and download tool. A search starts a background thread
 * that walks result pages from the searcher, fetches each small image, and appends the result
 * record to webImages and the picture to the thumbnail viewer in the same order, so a thumbnail
 * index is also a webImages index. The DL button starts a second background thread that saves
 * large images into the configured folder, while a one-second timer reads actionState and countdl
 * to show progress and end the run. The static actionState decides which toolbar buttons are
 * refused, and working tells the search loop to stop.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.IO;
using PhotoCatcher.ThumViewer;

namespace PhotoCatcher
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>

		private System.ComponentModel.IContainer components;

		private PhotoCatcher.ThumViewer.ThumViewer thumbViewer1;
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Splitter splitterMain;
		private System.Windows.Forms.ToolBar toolBarResult;
		private System.Windows.Forms.ColumnHeader columnHeaderKeyword;
		private System.Windows.Forms.ColumnHeader columnHeadeGroup;
		private System.Windows.Forms.TextBox textBoxKeyword;
		private System.Windows.Forms.ContextMenu contextMenuThumbnail;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ToolBarButton toolBarButtonSearchopt;
		private System.Windows.Forms.ToolBarButton toolBarButtonStopopt;
		private System.Windows.Forms.ToolBarButton toolBarButtonAllSelect;
		private System.Windows.Forms.ToolBarButton toolBarButtonDownload;
		private System.Windows.Forms.ToolBarButton toolBarButtonWebPage;
		private System.Windows.Forms.ToolBarButton toolBarButtonFolder;
		private System.Windows.Forms.Label labelStatus;

		public System.Windows.Forms.ImageList imageListToolBar;
		private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolBarButton toolBarButtonHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonStartAutoDl;
        private System.Windows.Forms.Button button1;

		private bool working;						//検索中フラグ
		/// <summary>
		/// Counts thumbnails added in the current search; shown in the status line and passed to
		/// select-all as the number of images.
		/// </summary>
		private int numFound;						//検索結果
		/// <summary>
		/// Static so getkeyword can return it without a Form1 instance.
		/// </summary>
		private static string keywordquery;         //検索キーワード
		private static string MyPicturePass;	    //MyPicturesフォルダのPath
		private string appName = "Photo Catcher";	//アプリケーション名
		private System.Threading.Thread download;	//ダウンロードスレッド
		private System.Threading.Thread oThread;	//検索スレッド
		private AutoDownloadForm autoDownloadForm;  //一括DL用
		/// <summary>
		/// Number of framed images saved so far in the current batch, read by the timer to decide
		/// when the run is over; reset only by a new search or a finished download.
		/// </summary>
		private int countdl;                        //一括DL用
		/// <summary>
		/// Position in the framed list from which a resumed batch continues; set to countdl when a
		/// batch is stopped, and items before it are skipped.
		/// </summary>
		private int countdlSuspend;                 //一括DL用


		/// <summary>
		/// WEB検索結果ArrayList同期化ラッパ
		/// </summary>
		System.Collections.ArrayList webImages =
			System.Collections.ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// Google画像 クラス
		/// </summary>
		PhotoCatcher.AutoDownloader.IWebImageDL google =
            new PhotoCatcher.AutoDownloader.AutoSearcher(new string[] { "all" }, new string[] { "Jpeg", "Gif", "Png", "Bmp", "Tiff" });
            
		#region フォーム

		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The image list and timer were created with components as their container, so they
			// are disposed here too.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.imageListToolBar = new System.Windows.Forms.ImageList(this.components);
			this.panelLeft = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonStartAutoDl = new System.Windows.Forms.Button();
			this.textBoxKeyword = new System.Windows.Forms.TextBox();
			this.columnHeaderKeyword = new System.Windows.Forms.ColumnHeader();
			this.columnHeadeGroup = new System.Windows.Forms.ColumnHeader();
			this.splitterMain = new System.Windows.Forms.Splitter();
			this.toolBarResult = new System.Windows.Forms.ToolBar();
			this.toolBarButtonSearchopt = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonStopopt = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonAllSelect = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonDownload = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonWebPage = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonFolder = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonHelp = new System.Windows.Forms.ToolBarButton();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.contextMenuThumbnail = new System.Windows.Forms.ContextMenu();
			this.labelStatus = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.thumbViewer1 = new PhotoCatcher.ThumViewer.ThumViewer();
			this.panelLeft.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageListToolBar
			// 
			this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBar.ImageStream")));
			this.imageListToolBar.TransparentColor = System.Drawing.Color.LightCyan;
			this.imageListToolBar.Images.SetKeyName(0, "search.bmp");
			this.imageListToolBar.Images.SetKeyName(1, "stop.bmp");
			this.imageListToolBar.Images.SetKeyName(2, "select.bmp");
			this.imageListToolBar.Images.SetKeyName(3, "dl.bmp");
			this.imageListToolBar.Images.SetKeyName(4, "web.bmp");
			this.imageListToolBar.Images.SetKeyName(5, "folder.bmp");
			this.imageListToolBar.Images.SetKeyName(6, "help.bmp");
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.groupBox1);
			this.panelLeft.Controls.Add(this.textBoxKeyword);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(176, 485);
			this.panelLeft.TabIndex = 5;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.buttonStartAutoDl);
			this.groupBox1.ForeColor = System.Drawing.SystemColors.Desktop;
			this.groupBox1.Location = new System.Drawing.Point(8, 60);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(160, 96);
			this.groupBox1.TabIndex = 16;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "画像";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(88, 53);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(49, 23);
			this.button1.TabIndex = 16;
			this.button1.Text = "HELP";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.Location = new System.Drawing.Point(15, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(139, 24);
			this.label1.TabIndex = 14;
			this.label1.Text = "自動一括ダウンロード";
			// 
			// buttonStartAutoDl
			// 
			this.buttonStartAutoDl.Location = new System.Drawing.Point(18, 53);
			this.buttonStartAutoDl.Name = "buttonStartAutoDl";
			this.buttonStartAutoDl.Size = new System.Drawing.Size(51, 23);
			this.buttonStartAutoDl.TabIndex = 15;
			this.buttonStartAutoDl.Text = "START";
			this.buttonStartAutoDl.UseVisualStyleBackColor = true;
			this.buttonStartAutoDl.Click += new System.EventHandler(this.buttonStartAutoDl_Click);
			// 
			// textBoxKeyword
			// 
			this.textBoxKeyword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxKeyword.Location = new System.Drawing.Point(8, 16);
			this.textBoxKeyword.Name = "textBoxKeyword";
			this.textBoxKeyword.Size = new System.Drawing.Size(160, 19);
			this.textBoxKeyword.TabIndex = 13;
			this.textBoxKeyword.Text = "検索キーワードを入力してください";
			// 
			// columnHeaderKeyword
			// 
			this.columnHeaderKeyword.Text = "Keyword";
			this.columnHeaderKeyword.Width = 188;
			// 
			// columnHeadeGroup
			// 
			this.columnHeadeGroup.Text = "Group";
			this.columnHeadeGroup.Width = 49;
			// 
			// splitterMain
			// 
			this.splitterMain.BackColor = System.Drawing.Color.Black;
			this.splitterMain.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitterMain.Location = new System.Drawing.Point(176, 0);
			this.splitterMain.Name = "splitterMain";
			this.splitterMain.Size = new System.Drawing.Size(4, 485);
			this.splitterMain.TabIndex = 6;
			this.splitterMain.TabStop = false;
			// 
			// toolBarResult
			// 
			this.toolBarResult.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBarResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toolBarResult.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.toolBarButtonSearchopt,
				this.toolBarButtonStopopt,
				this.toolBarButtonAllSelect,
				this.toolBarButtonDownload,
				this.toolBarButtonWebPage,
				this.toolBarButtonFolder,
				this.toolBarButtonHelp});
			this.toolBarResult.ButtonSize = new System.Drawing.Size(33, 33);
			this.toolBarResult.Cursor = System.Windows.Forms.Cursors.Hand;
			this.toolBarResult.DropDownArrows = true;
			this.toolBarResult.ImageList = this.imageListToolBar;
			this.toolBarResult.Location = new System.Drawing.Point(180, 0);
			this.toolBarResult.Name = "toolBarResult";
			this.toolBarResult.ShowToolTips = true;
			this.toolBarResult.Size = new System.Drawing.Size(669, 45);
			this.toolBarResult.TabIndex = 7;
			this.toolBarResult.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBarResult.Wrappable = false;
			this.toolBarResult.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarResult_ButtonClick);
			// 
			// toolBarButtonSearchopt
			// 
			this.toolBarButtonSearchopt.ImageIndex = 0;
			this.toolBarButtonSearchopt.Name = "toolBarButtonSearchopt";
			this.toolBarButtonSearchopt.Text = "検索";
			this.toolBarButtonSearchopt.ToolTipText = "キーワードを検索します";
			// 
			// toolBarButtonStopopt
			// 
			this.toolBarButtonStopopt.ImageIndex = 1;
			this.toolBarButtonStopopt.Name = "toolBarButtonStopopt";
			this.toolBarButtonStopopt.Text = "停止";
			this.toolBarButtonStopopt.ToolTipText = "検索、ダウンロード中にダウンロードを停止します";
			// 
			// toolBarButtonAllSelect
			// 
			this.toolBarButtonAllSelect.ImageIndex = 2;
			this.toolBarButtonAllSelect.Name = "toolBarButtonAllSelect";
			this.toolBarButtonAllSelect.Text = "ALL";
			this.toolBarButtonAllSelect.ToolTipText = "全ての画像を選択します";
			// 
			// toolBarButtonDownload
			// 
			this.toolBarButtonDownload.ImageIndex = 3;
			this.toolBarButtonDownload.Name = "toolBarButtonDownload";
			this.toolBarButtonDownload.Text = "DL";
			this.toolBarButtonDownload.ToolTipText = "画像をダウンロードします";
			// 
			// toolBarButtonWebPage
			// 
			this.toolBarButtonWebPage.ImageIndex = 4;
			this.toolBarButtonWebPage.Name = "toolBarButtonWebPage";
			this.toolBarButtonWebPage.Text = "Web";
			this.toolBarButtonWebPage.ToolTipText = "画像があるサイトへJUMP";
			// 
			// toolBarButtonFolder
			// 
			this.toolBarButtonFolder.ImageIndex = 5;
			this.toolBarButtonFolder.Name = "toolBarButtonFolder";
			this.toolBarButtonFolder.Text = "フォルダ";
			this.toolBarButtonFolder.ToolTipText = "DL画像のあるフォルダの表示";
			// 
			// toolBarButtonHelp
			// 
			this.toolBarButtonHelp.ImageIndex = 6;
			this.toolBarButtonHelp.Name = "toolBarButtonHelp";
			this.toolBarButtonHelp.Text = "HELP";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.OwnerDraw = true;
			this.menuItem1.Text = "-";
			// 
			// contextMenuThumbnail
			// 
			this.contextMenuThumbnail.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1});
			// 
			// labelStatus
			// 
			this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelStatus.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelStatus.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelStatus.ForeColor = System.Drawing.SystemColors.Desktop;
			this.labelStatus.Location = new System.Drawing.Point(180, 45);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(669, 24);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.Text = "[検索] を開始して下さい";
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// thumbViewer1
			// 
			this.thumbViewer1.AutoScroll = true;
			this.thumbViewer1.BackColor = System.Drawing.SystemColors.Window;
			this.thumbViewer1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.thumbViewer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.thumbViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.thumbViewer1.Location = new System.Drawing.Point(180, 45);
			this.thumbViewer1.Name = "thumbViewer1";
			this.thumbViewer1.Size = new System.Drawing.Size(669, 440);
			this.thumbViewer1.TabIndex = 2;
			this.thumbViewer1.Tag = "検索キーワードを入力してください。";
			this.thumbViewer1.ThumbnailSize = 128;
			this.thumbViewer1.Click += new System.EventHandler(this.thumbViewer1_Click);
			this.thumbViewer1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.thumbViewer1_MouseDown);
			this.thumbViewer1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.thumbViewer1_KeyDown);
			// 
			// Form1
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(849, 485);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.thumbViewer1);
			this.Controls.Add(this.toolBarResult);
			this.Controls.Add(this.splitterMain);
			this.Controls.Add(this.panelLeft);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "Form1";
			this.Text = "Photo Catcher";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panelLeft.ResumeLayout(false);
			this.panelLeft.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// フォームにロードで発生するActionState
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			//ツールバーの初期化
			this.readyToStart();
			
			//Window タイトルバーの初期化
			this.Text = appName;

			//TextBox文字数≦20
			textBoxKeyword.MaxLength=20;

			//スペシャルフォルダのMyPicturesのパスを取得
			MyPicturePass = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		}

		/// <summary>
		/// Returns the keyword of the most recent search as read from the text box in startWorker;
		/// null before any search.
		/// </summary>
		public static string getkeyword()
		{
			return keywordquery;
		}
		#endregion

		#region ツールバー サーバ部分

		/// <summary>
		/// ツールバークリック操作
		/// </summary>
		private void toolBarResult_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Dispatches by the button's position in the toolbar, which follows the AddRange order
			// in InitializeComponent: 0 search, 1 stop, 2 select all, 3 download, 4 web page, 5
			// folder, 6 help; reordering those buttons changes which case runs.
			switch (toolBarResult.Buttons.IndexOf(e.Button))
			{
			case 0:     //検索
				switch (actionState)
				{
				case  3:   displayMessageDialog(0);    return;	 //ダウンロード中です。
				default :                                        //ツールバー<探索>送信状態
					// Search is refused only while a download runs; any other state, including a
					// search in progress, reaches startWorker, which itself refuses a second live
					// search thread.
					actionState = 0;
					this.startWorker();
					break;
				}
				break;	

			case 1: //停止
				// Stop sets state 1 at once, even when idle; if a download is running, a batch
				// loop breaks at its next item and the next timer tick aborts the thread and
				// reports the stop.
				actionState = 1;
				this.stopWorker();
				break;

            case 2: //画像全選択
                switch (actionState)
                {
                    case (int)ActionState.ActionEnd:	displayMessageDialog(4);	return; //検索を開始して下さい
                    // These actions are refused while actionState is 0, which stays set until stop
                    // or a finished download changes it to 1.
                    case 0:		displayMessageDialog(1);	return; //まだ検索中です
                    case 3:     displayMessageDialog(0);    return;  //ダウンロード中です。
                    default:    this.AllSelectBotton_click();break;  //画像を全て選択
                }
                break;

            case 3: //画像ダウンロード
                switch (actionState)
                {
                    case (int)ActionState.ActionEnd:	displayMessageDialog(4);	return; //検索を開始して下さい
                    case 0:		displayMessageDialog(1);	return; //まだ検索中です
                    case 3:     displayMessageDialog(0);    return;  //ダウンロード中です。
                    default:
                        // State 3 and the timer are set before the thread starts, so the first
                        // tick already sees a running download and a second DL press is refused.
                        actionState = 3;
                        timer1.Enabled = true;
                        //ダウンロード機能Threadの起動
                        download = 
                            new System.Threading.Thread(new ThreadStart(this.DownloadBotton_click));
                        download.IsBackground = true;//メインスレッド終了と同期し、ダウンロードスレッド終　了
                        download.Name = "Download:";//ダウンロードスレッドの名前
					    download.Start();
                    break;
                }
                break;

            case 4: //リンク先のWEBページへJUMP
                switch (actionState)
                {
                    case (int)ActionState.ActionEnd:    displayMessageDialog(4);    return;//検索を開始して下さい
                    // Opening the detail page works in any state after the first search, even
                    // during a search or download.
                    default:    this.WebPageBotton_click(); break; //Web Page DL
                }
                break;

            case 5: //DLフォルダを開く
                switch (actionState)
                {
                    case (int)ActionState.ActionEnd:	displayMessageDialog(4);	return; //検索を開始して下さい
                    // Passing false opens the folder instead of only returning its path.
                    default:	this.FolderOpenBotton_click(false); break; //FolderOpenボタン
                }
                break;

            case 6://HELP ダウンロードの方法
                // Help opens in every state.
                openHelpFile();
                break;
            }//e.Button
		
		}//toolBarResult_ButtonClick

		/// <summary>
		/// 検索スレッドの起動
		/// </summary>
		private void startWorker()
		{
			// A new search waits until the previous search thread has ended, or both would fill the
			// list and the viewer.
			if (oThread != null && oThread.IsAlive)
			{
				displayMessageDialog(1);
				return;
			}

			//入力ボックスからキーワードを取得
			keywordquery = textBoxKeyword.Text;
			System.Console.WriteLine("検索キーワード:"+keywordquery);
			
			//入力キーワードの有無確認
			if(keywordquery == "")
			{
				// An empty keyword starts nothing and leaves the previous results, viewer and
				// counters untouched.
				return;
			}

            //Window タイトルバーの初期化
            this.Text = appName;

			// Both lists are cleared together before the thread starts, so webImages and viewer
			// indexes start from zero in step.
			webImages.Clear();      //Search ArrayListの初期化
			google.Reset();         //Searchクラスを通常検索に戻す
			thumbViewer1.Clear();   //ThumbViewの画像を削除
			thumbViewer1.Focus();   //ThumbViewにフォーカスセット
			thumbViewer1.FrameImageListClear();//ThumbViewの選択画像のgetFrameを初期化

			// The resume counters are reset here, so a stopped batch cannot be resumed across
			// searches.
			working	 = true;
			numFound = 0;
			countdl  = 0;  //リジュームDL用
			countdlSuspend  = 0;//リジュームDL用

			SettingForm settingForm = new SettingForm();//SettingForm   
			settingForm.ShowDialog();
			settingForm.Dispose();

			// Cancelling the settings dialog returns after the results were already cleared, so
			// the viewer stays empty with no search running.
			if (settingForm.CancelFlag == true)
			{
				return;
			}

			// Background thread, so an unfinished search does not keep the process alive after the
			// window closes.
			oThread = new Thread(new ThreadStart(this.adding));
			oThread.Name ="AddImage";
			oThread.IsBackground = true;
			oThread.Start();
		}

		/// <summary>
		/// 検索・ダウンロードスレッドの終了
		/// </summary>
		private void stopWorker()
		{
            // With no search running, stop only returns focus to the keyword box; otherwise
            // clearing working makes adding leave its loops before the next image and call
            // readyToStart itself.
            if ( !working )
			{
                readyToStart();
                
				return;
			}
			working = false;
		}

        /// <summary>
        /// 画像全選択
        /// </summary>
        private void AllSelectBotton_click()
        {
            // numFound equals the number of thumbnails added so far, so every shown image is
            // selected.
            thumbViewer1.AllSelectImage(numFound);
        }

        /// <summary>
        /// 画像ダウンロード
        /// </summary>
        private void DownloadBotton_click()
        {
            // Passing true returns the folder path without opening it; a null path from the
            // settings ends the download without saving anything.
            string downloadPass = this.FolderOpenBotton_click(true);

            if (downloadPass == null)
            {
                return;
            }
            else
            {
                // No framed images means single-image mode, which saves only the thumbnail at
                // SelectedIndex.
                if (thumbViewer1.FrameImageListCount() == 0)
                {
                    this.downloadImageToLocacl(downloadPass);
                }
                else
                {
                    this.downloadImageToLocacl(downloadPass, thumbViewer1.FrameImageListGet());
                }
            }
        }

        /// <summary>
        /// リンク先のWEBへJUMP
        /// </summary>
        private void WebPageBotton_click()
        {
            // SelectedIndex is -1 when no thumbnail is selected; otherwise it also indexes
            // webImages because both were filled in the same order.
            if (thumbViewer1.SelectedIndex != -1)
            {
                try
                {
                    PhotoCatcher.AutoDownloader.WebImageDL wi = (PhotoCatcher.AutoDownloader.WebImageDL)webImages[thumbViewer1.SelectedIndex];
                    System.Console.WriteLine("WebPage:" + wi.DetailPageURL);
                    System.Diagnostics.Process.Start("http://" + wi.DetailPageURL);
                }
                catch
                {
                    System.Console.WriteLine("-- ERROR --: WebPageBotton_click()");
                }
            }
            else
            {
                displayMessageDialog(2);
            }
        }

        /// <summary>
		/// ダウンロードフォルダを開く
        /// return:DownloadFolder:使用時はダウンロードFolderを
		/// </summary>
        private string FolderOpenBotton_click(bool downloadFlag)
        {
            //ダウンロードペインで設定したパスをとる
            DateTime dt = DateTime.Now;
            // Name of the fallback subfolder under My Pictures, built from today's date as year,
            // month and day joined by underscores.
            string SaveFolder = dt.ToString("yyyy_MM_dd");
            string downloadFolder = SettingForm.DirPath();

            // A null path skips all folder handling and is returned as null.
            if (downloadFolder != null)
            {
                // Errors from the fallback creation or from opening the folder are swallowed; the
                // path chosen so far is still returned.
                try
                {
                    if (!Directory.Exists(downloadFolder))
                    {
                        try
                        {
                            // If the configured folder cannot be created, the date-named folder
                            // under My Pictures is created and used instead, and its name is shown
                            // to the user.
                            Directory.CreateDirectory(downloadFolder);
                        }
                        catch
                        {
                            Directory.CreateDirectory(MyPicturePass + @"\" + SaveFolder);
                            downloadFolder = MyPicturePass + @"\" + SaveFolder;
                            MessageBox.Show("DownLoadフォルダ:MyPicturePass\\"+SaveFolder);
                        }

                    }

                    if (downloadFlag == false)
                    {
                        // Starting a process on a folder path opens it in the shell's file
                        // browser.
                        System.Diagnostics.Process.Start(downloadFolder);
                    }
                }
                catch
                {
                }
            }
            return downloadFolder;
        }

		#endregion

		#region スレッド処理

		/// <summary>
        /// 検索スレッド
		/// </summary>
		private void adding()
		{
				do
				{
					// Each pass fetches the current page of results for the keyword; the stop
					// check runs before every image, so stopping takes effect within one image
					// download.
					foreach (PhotoCatcher.AutoDownloader.WebImageDL wi in google.GetImages(keywordquery))
					{
						if(working == false){break;}

						// Images that fail to download come back null and are skipped, so they
						// take no index in webImages or the viewer.
						Image img = downloadImage(wi.SmallImageURL);
						try
						{
							if (img != null)
							{
								// The record is added before the thumbnail so that, when the
								// viewer shows image n, webImages already holds entry n.
								webImages.Add(wi);
								addToThumbViewer(img);
							}
						}
						finally
						{
							// addToThumbViewer uses Invoke, which blocks until the UI thread has
							// run Add, so the image is disposed only after Add has returned.
							if (img != null) img.Dispose();
						}
					}
				}while(google.MoveNext() && working == true);

			// Reached on normal end and on stop; clearing working means a later stop press just
			// refocuses the keyword box.
			working = false;
            readyToStart();
		}

		/// <summary>
		/// 検索ステータスがReady状態の時、入力ボックスを初期化
		/// </summary>
		private delegate void readyToStartDelegate();
		private void readyToStart()
		{
			// Called from the search thread at its end, so the focus changes are marshalled to the
			// UI thread.
			if(this.InvokeRequired)
			{
				this.Invoke(new readyToStartDelegate(readyToStart));
				return;
			}
			this.ActiveControl = textBoxKeyword;
			textBoxKeyword.Focus();
			textBoxKeyword.SelectAll();
		}

		/// <summary>
		/// 検索一覧のとりまと
		/// </summary>
		private delegate void addToThumbViewerDelegate(System.Drawing.Image img);
		private void addToThumbViewer(System.Drawing.Image img)
		{
			try
			{
				// Invoke rather than BeginInvoke keeps the search thread waiting until the
				// thumbnail is added, which the caller's Dispose relies on.
				if(this.InvokeRequired)
				{
					this.Invoke(new addToThumbViewerDelegate(addToThumbViewer), new object[]{img});
				}
				else
				{
					// Pre-increment, so the first image shows a count of 1 and numFound matches
					// the number of thumbnails after Add.
					labelStatus.Text = string.Format("検索結果：{0} 件 (複数画像を選択する場合は、[Ctrl]キー + 左クリックで選択してください)", ++numFound);
					thumbViewer1.Add(img);
				}
			}
			catch
			{
				// Any failure, such as Invoke on a closed form, clears working so the search loop
				// ends.
				working = false;
			}
		}

		#endregion

		#region 画像の取得(小画像/大画像)

		/// <summary>
		/// 小画像の取得
		/// </summary>
		public static Image downloadImage(string url)
		{
			// Returns a standalone Bitmap, or null if the request or decoding fails; the stream
			// and client are closed in every case.
			Image img = null;
			WebClient webClient = null;
			Stream stream = null;
			try
			{   
				webClient = new WebClient();
				stream = webClient.OpenRead(url);
				// A copy, because an image read from a stream needs that stream open while it lives.
				using (Image loaded = System.Drawing.Image.FromStream(stream)) img = new Bitmap(loaded);
                    
			}
			catch
			{
			}
			finally
			{
				if (stream != null) stream.Close();
				if (webClient != null) webClient.Dispose();
			}
			return img;
		}

		/// <summary>
		/// 大画像を取ってきたDLフォルダへ登録
		/// </summary>
		private void downloadImageToLocacl(string downloadPass)
		{
			// Single-image path: saves the large image of the selected thumbnail, using the index
			// shared with webImages.
			PhotoCatcher.Downloader.DownloadToLocal downloadToLocal = new PhotoCatcher.Downloader.DownloadToLocal();
			if (thumbViewer1.SelectedIndex != -1)
			{
				PhotoCatcher.AutoDownloader.WebImageDL wi = (PhotoCatcher.AutoDownloader.WebImageDL)webImages[thumbViewer1.SelectedIndex];
				downloadToLocal.DownloadToFile(wi.LargeImageURL,downloadPass);		
				// Reports completion at once, which resets the counters and sets state 1.
				writeLabelStatus(1);
			}
			else
			{
				displayMessageDialog(3);
				// Nothing was downloaded: back to the stopped state, so the timer ends this run and DL works again.
				actionState = 1;
			}
		}

		/// <summary>
		/// overload
		/// 選択されたものをすべてダウンロードする
		/// </summary>
		private void downloadImageToLocacl(string downloadPass,ArrayList imageList)
		{
			 //ダウンロードクラス
			PhotoCatcher.Downloader.DownloadToLocal downloadToLocal = new PhotoCatcher.Downloader.DownloadToLocal();
			// Position in the framed list, compared with countdlSuspend to skip images saved
			// before a stop.
			int countloop =0;  

			//ダウンロードする画像をArraylistから<検索順>で取り出す インデックスは<選択順>
			foreach (int i in thumbViewer1.FrameImageListGet())
			{
				// Checked before each image, so stop takes effect between images; the current
				// countdl is kept for the next DL press.
				if(actionState == 1)
				{
					//ダウンロード中止でリジュームダウンロード
					System.Console.WriteLine("countdl:" + countdl + "-<0>-countdlSuspend:" + countdlSuspend);
					countdlSuspend = countdl;//中断した時のダウンロードした数をSave
					break;
				}
				// Example: five framed images, stopped after two were saved, so countdlSuspend is
				// 2; the next run skips positions 0 and 1, saves 2 to 4 and brings countdl from 2
				// to 5, which the timer then sees as finished.
				if (countdlSuspend <= countloop)//リジュームDLで表示されている画像を取り込むのを防ぐには
				{
					System.Console.WriteLine("countdl:" + countdl+ "-<1>-countdlSuspend:" + countdlSuspend);
					PhotoCatcher.AutoDownloader.WebImageDL wi = (PhotoCatcher.AutoDownloader.WebImageDL)webImages[i];
					downloadToLocal.DownloadToFile(wi.LargeImageURL,downloadPass);
					countdl++;
				}
				else
				{
					System.Console.WriteLine("countdl:" + countdl+ "-<2>-countdlSuspend:" + countdlSuspend);
				}

				 countloop++;
				 System.Threading.Thread.Sleep(100);//0.1 sec ブロック
            }
       }

		#endregion

		#region ファンクションキー/マウスクリック

		/// <summary>
		/// 検索ボックスのEnterkey EscapeKey コントロール
		/// </summary>
		private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is set, so the form sees Enter and Escape before the focused control;
			// with Ctrl held both are ignored.
			if(e.KeyCode == Keys.Return && e.Control == false)
			{
				// Refused during a download, like the search button, since a search clears webImages.
				if (actionState == 3) { displayMessageDialog(0); return; }
				this.startWorker();
			}
			else if(e.KeyCode == Keys.Escape && e.Control == false)
			{
				// Escape only clears working; unlike the stop button it leaves actionState
				// unchanged.
				this.stopWorker();
			}
		}

        /// <summary>
        /// ダブルクリックでWEBへJUMP
        /// </summary>
		private void thumbViewer1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Clicks is 2 on the second press of a double click, which opens the selected image's
			// detail page.
			if(e.Clicks == 2)
			{
                WebPageBotton_click();
			}
		}
		#endregion

		#region メッセージ出力

		/// <summary>
		/// ダウンロード経過表示タイマー
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
               // Ticks once a second while a download run is active; the DL button enables the
               // timer and writeLabelStatus disables it when the run stops or ends.
               writeLabelStatus(0);
		}   //timer1_Tick()

		/// <summary>
		/// 画像をダウンロードの経過メッセージ
		/// 入力引数:0 <ダウンロード中>
		/// 入力引数:1 <画像をDLフォルダへ・・・>
		/// </summary>
		private void writeLabelStatus(int msg)
		{
			// Code 0 is the periodic progress check and code 1 the end of a run.
			switch(msg)
			{
                default :   return;//引数以外は表示しない。

				//ダウンロード中
				case 0:     
                    System.Console.WriteLine ("-- actionState --: " + actionState);
                        
                    // Only states 1 and 3 act; 0 and ActionEnd leave the label as it is.
                    switch( actionState )
                    {
                        default :   return;

                        case 1:
                            // State 1 means stop was pressed, so the download thread is aborted
                            // and the timer stops; countdl and countdlSuspend are kept for a
                            // resumed run.
                            download.Abort();                        
                            labelStatus.Text="STATUS: ダウンロードを停止しました。([DLボタン]で,途中からダウンロード可能です。)";//ダウンロード停止
                            timer1.Enabled = false;
                            break;

                        case 3:
                            // Once all framed images are counted (none for a single image) and the
                            // download thread has ended, the download is finished.
                            if (countdl == thumbViewer1.FrameImageListCount() && !download.IsAlive)
                            {
                                writeLabelStatus(1);
                            }
                            else
                            {
                                // Example: three of five framed images saved shows 3 / 5.
                                labelStatus.Text = 
                                            string.Format("STATUS: 画像をダウンロード中　<{0} / {1} 件> ([停止ボタン]でDL停止)"
                                                                    ,countdl,thumbViewer1.FrameImageListCount());
                            }
                            break;
                    }
                
                    break;

				//終了宣言
				case 1: 					       
                    // Resets counters and sets the stopped state 1, so ALL and DL work again and the
                    // next download starts from the first image.
                    download.Abort();
                    actionState = 1;
                    countdlSuspend = 0;
				    countdl = 0;
                    timer1.Enabled = false;
					labelStatus.Text = "STATUS: ダウンロード が終了しました";
					break;	
			} 
		}   //writeLabelStatus()

		/// <summary>
		/// メッセージダイアログ表示
		/// </summary>
		private void displayMessageDialog(int msg)
		{
			// Codes 0 to 4 each map to one error box; callers pass the code matching the refused
			// state.
			switch(msg)
			{
				default :   return;//引数以外は表示しない。
				
				case 0:
					MessageBox.Show("ダウンロード中です。[停止ボタン]でDL停止して下さい", "ERROR");
					break;

				case 1:
					MessageBox.Show("検索中です。[停止ボタン]で検索を停止して下さい", "ERROR");
					break;

				case 2:
					MessageBox.Show("画像が１つ選択されているか確認して下さい", "ERROR");
					break;

				case 3:
					MessageBox.Show("ダウンロードする画像が選択されているか確認して下さい", "ERROR");
					break;
				
				case 4:
					MessageBox.Show("検索を開始して下さい", "ERROR");
					break;

			}
		}

        /// <summary>
        /// ファイルを開く
        /// </summary>
        private static void openHelpFile()
        {
            try
            {
                // The PDF is looked up in the program's startup folder; a missing file or failed
                // launch is ignored.
                string MyaboutFile = "Photo Catcherについて.pdf";
                string AppPass = System.Windows.Forms.Application.StartupPath;
                System.Diagnostics.Process.Start(AppPass + @"\" + MyaboutFile);
            }
            catch
            {
            }
        }

		#endregion

		#region 画像ダウンロード 一括ダウンロードスレッド

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Lets a running search loop end at its next check once the window has closed.
            this.working = false;
        }

        private void thumbViewer1_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void thumbViewer1_Click(object sender, EventArgs e)
        {
        }

        private void buttonStartAutoDl_Click(object sender, EventArgs e)
        {
            // Each click opens a new modeless download window; the field keeps only the latest
            // one, and any failure to create or show it is ignored.
            try
            {
                //ダウンロードフォームをNew
                autoDownloadForm = new AutoDownloadForm();
                autoDownloadForm.Show();
            }
            catch
            {
 
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            //ヘルプファイル オープン
            openHelpFile();
        }

        #endregion

        /// <summary>
        /// actionState holds ActionEnd (-1) until the first search, 0 once the search button is
        /// pressed, 1 after stop or a finished download, and 3 while a download runs. It is static
        /// and public because the download thread and the timer both read it.
        /// </summary>
        public static int actionState = (int)ActionState.ActionEnd;

        /// <summary>
        /// Only ActionEnd is named; states 0, 1 and 3 are used as bare integers.
        /// </summary>
        public enum ActionState { ActionEnd = -1 }
	}
}
