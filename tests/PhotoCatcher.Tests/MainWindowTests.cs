/*
 * Drives the main window Form1 through its toolbar and the thumbnail viewer: searching, stopping,
 * framing thumbnails, downloading, opening the web page and creating the folder, with refusals
 * checked by their messages and saved files checked in a fresh folder. Toolbar clicks, mouse and
 * key events go through the protected handlers via Stand.Call, and private state is read with
 * Stand.Field. Form1.actionState is static and shared, so it is reset before each form is created
 * and tests that change it set it back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhotoCatcher.Tests
{
    public class MainWindowTests : IDisposable
    {
        readonly Form1 form;
        readonly string folder = Stand.NewFolder();

        public MainWindowTests()
        {
            Stand.Start();
            Form1.actionState = -1;
            form = new Form1();
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        ToolBar Bar { get { return form.Controls.OfType<ToolBar>().Single(); } }
        ThumViewer.ThumViewer Viewer { get { return form.Controls.OfType<ThumViewer.ThumViewer>().Single(); } }
        string Status { get { return form.Controls.OfType<Label>().Single().Text; } }
        int Found { get { return Stand.Field<int>(form, "numFound"); } }

        /// <summary>A click on the toolbar button at this index.</summary>
        void Press(int button)
        {
            // Calls the toolbar's protected click handler, so the index picks the button; tests
            // use 0 to search, 1 to stop, 2 to frame all and 3 to download.
            Stand.Call(Bar, "OnButtonClick", new ToolBarButtonClickEventArgs(Bar.Buttons[button]));
        }

        void Search(string keyword, string into = null)
        {
            Stand.Field<TextBox>(form, "textBoxKeyword").Text = keyword;
            Stand.AnswerSetting(into ?? folder);
            Press(0);
            WaitForSearchEnd();
        }

        void WaitForSearchEnd()
        {
            // A search runs on the form's oThread; once it ends, all pages have been added.
            Stand.WaitFor(() => !Stand.Field<System.Threading.Thread>(form, "oThread").IsAlive);
        }

        void ClickThumbnail(int index)
        {
            int grid = Stand.Field<int>(Viewer, "gridSize");
            // A point 5 pixels into the index-th cell of the first row; if gridSize were 128,
            // index 2 would give x = 261.
            Stand.Call(Viewer, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, index * grid + 5, 5, 0));
        }

        void HoldCtrl()
        {
            // Sets the viewer's private key state as if Ctrl were held, so the next clicks toggle
            // frames until a ControlKey key-up.
            typeof(ThumViewer.ThumViewer).GetField("keyStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(Viewer, (int)ThumViewer.ThumViewer.CtrlKey.CtrlKeyDown);
        }

        [Fact]
        public void StartShowsToolbarIconKeywordBoxAndButtons()
        {
            Assert.Equal(7, Bar.Buttons.Count);
            Assert.Equal(7, form.imageListToolBar.Images.Count);
            Assert.Equal("help.bmp", form.imageListToolBar.Images.Keys[6]);
            Assert.Equal(16, form.Icon.Width);
            Assert.Equal("Photo Catcher", form.Text);
        }

        [Fact]
        public void SearchShowsEveryPageOfThumbnailsAndCountsThem()
        {
            Stand.Field<TextBox>(form, "textBoxKeyword").Text = "flower";
            Stand.AnswerSetting(folder);
            Press(0);
            Stand.WaitFor(() => Found > 0);
            // A second search press while one runs is refused with the searching message.
            using (Stand.AnswerSetting(folder)) using (Stand.AnswerMessage()) Press(0);
            Assert.Equal("検索中です。[停止ボタン]で検索を停止して下さい", Stand.Message);
            WaitForSearchEnd();
            Assert.Equal(24, Found);
            Assert.Equal(24, Stand.Field<System.Collections.ArrayList>(form, "webImages").Count);
            Assert.StartsWith("検索結果：24 件", Status);
            Assert.Equal(folder, SettingForm.DirPath());

            // Narrowing the client area to 300 wide and restoring it must leave the thumbnail size
            // at 128.
            Size size = form.ClientSize;
            form.ClientSize = new Size(300, size.Height);
            form.ClientSize = size;
            Assert.Equal(128, Viewer.ThumbnailSize);
        }

        [Fact]
        public void EmptyKeywordKeepsResultsAndCancelStartsNoSearch()
        {
            Search("sky");
            Stand.Field<TextBox>(form, "textBoxKeyword").Text = "";
            // An empty keyword keeps the 4 sky results; cancelling the folder dialog for flower
            // starts no search, and after 500 ms the count reads 0.
            using (Stand.AnswerSetting(null)) Press(0);
            Assert.Equal(4, Found);

            Stand.Field<TextBox>(form, "textBoxKeyword").Text = "flower";
            Stand.AnswerSetting(null);
            Press(0);
            Stand.Pump(500);
            Assert.Equal(0, Found);
        }

        [Fact]
        public void StopEndsSearch()
        {
            Stand.Field<TextBox>(form, "textBoxKeyword").Text = "flower";
            Stand.AnswerSetting(folder);
            Press(0);
            Press(1);
            Stand.Pump(1000);
            Assert.InRange(Found, 0, 1);
            Assert.Equal(1, Form1.actionState);
        }

        [Fact]
        public void ToolbarAndEnterRefuseBeforeSearchWhileSearchingAndWhileDownloading()
        {
            Stand.AnswerMessage();
            Press(2);
            Assert.Equal("検索を開始して下さい", Stand.Message);

            // A finished search still counts as searching until Stop is pressed, so download is
            // refused; other tests press 1 first.
            Search("cat");
            Stand.AnswerMessage();
            Press(3);
            Assert.Equal("検索中です。[停止ボタン]で検索を停止して下さい", Stand.Message);

            // With actionState 3 both the search button and Enter are refused with the downloading
            // message, and the 3 cat results stay.
            Form1.actionState = 3;
            Stand.AnswerMessage();
            Press(0);
            Assert.Equal("ダウンロード中です。[停止ボタン]でDL停止して下さい", Stand.Message);
            using (Stand.AnswerSetting(null)) using (Stand.AnswerMessage()) Stand.Call(form, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal("ダウンロード中です。[停止ボタン]でDL停止して下さい", Stand.Message);
            Assert.Equal(3, Stand.Field<System.Collections.ArrayList>(form, "webImages").Count);
            Form1.actionState = 1;
        }

        [Fact]
        public void ClickSelectsOneCtrlClickTogglesFramesAndAllFramesEvery()
        {
            Search("cat");
            Press(1);
            ClickThumbnail(0);
            Assert.Equal(0, Viewer.SelectedIndex);
            Assert.Equal(0, Viewer.FrameImageListCount());

            // Ctrl-clicks turn 1 on, 2 on, then 1 off, leaving frame 2; after Ctrl is released a
            // plain click on 0 leaves the frames alone.
            HoldCtrl();
            ClickThumbnail(1);
            ClickThumbnail(2);
            ClickThumbnail(1);
            Stand.Call(Viewer, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
            ClickThumbnail(0);
            Assert.Equal(new object[] { 2 }, Viewer.FrameImageListGet().ToArray());

            Press(2);
            Assert.Equal(new object[] { 0, 1, 2 }, Viewer.FrameImageListGet().ToArray());

            // Painting an emptied viewer must not throw.
            Viewer.Clear();
            using (Graphics g = Viewer.CreateGraphics()) Stand.Call(Viewer, "OnPaint", new PaintEventArgs(g, Viewer.ClientRectangle));
        }

        [Fact]
        public void DownloadStopsAndResumesUntilEveryFramedImageIsSaved()
        {
            Search("flower");
            Press(1);
            Press(2);
            Assert.Equal(24, Viewer.FrameImageListCount());
            Press(3);
            HoldCtrl();
            ClickThumbnail(0);
            // A Ctrl-click during a download leaves the 24 frames as they were.
            Assert.Equal(24, Viewer.FrameImageListCount());
            Stand.Pump(700);
            Press(1);
            Stand.WaitFor(() => Status.Contains("停止しました"));
            // Stopping after 700 ms leaves between 1 and 23 files; resuming ends with exactly 24,
            // so no image is saved twice under a new name.
            Assert.InRange(Directory.GetFiles(folder).Length, 1, 23);

            Press(3);
            Stand.WaitFor(() => Status.Contains("終了しました"));
            Assert.Equal(24, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void DownloadSavesTheSelectedImage()
        {
            Search("cat");
            Press(1);
            ClickThumbnail(1);
            Press(3);
            Stand.WaitFor(() => Status.Contains("終了しました"));
            Assert.Equal(new[] { "cat02.bmp" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void DownloadAnswersNoSelectionThenSavesIntoTheFallbackFolder()
        {
            // Points Form1's private fallback folder at the test folder; with nothing selected,
            // download stops with a message, and with /proc/none as the chosen folder the file is
            // expected in a yyyy_MM_dd subfolder of the fallback.
            typeof(Form1).GetField("MyPicturePass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, folder);
            Search("cat");
            Press(1);
            Stand.AnswerMessage();
            Press(3);
            Stand.WaitFor(() => Status.Contains("停止しました"));
            Assert.Equal("ダウンロードする画像が選択されているか確認して下さい", Stand.Message);

            Search("cat", "/proc/none");
            Press(1);
            ClickThumbnail(1);
            Stand.AnswerMessage();
            Press(3);
            Stand.WaitFor(() => Status.Contains("終了しました"));
            Assert.StartsWith("DownLoadフォルダ:", Stand.Message);
            Assert.Equal(new[] { "cat02.bmp" }, Directory.GetFiles(Path.Combine(folder, DateTime.Now.ToString("yyyy_MM_dd"))).Select(Path.GetFileName));
        }

        [Fact]
        public void WebOpensThePageOfTheSelectedImage()
        {
            Search("cat");
            Press(1);
            ClickThumbnail(2);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // The web button writes the page address there; finally restores the real writer for
            // other tests.
            try { Press(4); }
            finally { Console.SetOut(console); }
            Assert.Contains("WebPage:127.0.0.1:" + Stand.Port + "/page/img030", output.ToString());
        }

        [Fact]
        public void FolderCreatesTheChosenFolder()
        {
            Search("cat");
            // Searching does not create the chosen folder; pressing button 5 does.
            Assert.False(Directory.Exists(folder));
            Press(5);
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void HelpDocumentStandsBesideTheExe()
        {
            // CodeBase is a URI, so it becomes a local path before its directory is taken.
            string exe = new Uri(typeof(Form1).Assembly.CodeBase).LocalPath;
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(exe), "Photo Catcherについて.pdf")));
        }
    }
}
