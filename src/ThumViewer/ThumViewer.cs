/*
 * A scrollable user control that shows thumbnails in a grid and keeps track of two kinds of
 * selection. Add shrinks each image to a 150-pixel copy that the control owns and draws it at
 * once. updateRowsCols recomputes columns, cell size and scroll height from the client width, and
 * OnPaint redraws only the rows inside the clip rectangle. A plain click moves a single selection
 * frame, while a click with Ctrl held toggles the clicked index in FrameImageList, whose frames
 * are drawn over the single one. Clicks do nothing while Form1.actionState is ActionEnd.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace PhotoCatcher.ThumViewer
{
    /// <summary>
    /// 概要の説明です。
    /// </summary>
    public class ThumViewer : System.Windows.Forms.UserControl
    {
        private const int baseSize = 150;
        private const int padding = 10;

        /// <summary>
        /// Holds a CtrlKey value as an int; it starts at 0, which is neither member, and reads as
        /// Ctrl not held.
        /// </summary>
        private int keyStatus;
        private int thumbSize;
        private int thumbSizeSet;   // the size asked for; thumbSize is shrunk from it to fit a cell
        private int cols, rows;
        private int gridSize;
        private int selectedIndex;
        private Pen framePen;
        private Pen frameErasePen;

        /// <summary>
        /// Integer indices into images that carry a Ctrl-click frame, kept in click order with no
        /// duplicates.
        /// </summary>
        private ArrayList FrameImageList = new System.Collections.ArrayList();
        /// <summary>
        /// Thumbnail bitmaps made by Add; the control disposes them in Clear and Dispose.
        /// </summary>
        private ArrayList images = new ArrayList();
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public enum CtrlKey
        { CtrlKeyDown = 1, CtrlKeyUp = 2 }

        public ThumViewer()
        {
            // この呼び出しはデザイナ
            InitializeComponent();
            // Double buffering with all painting done in WM_PAINT keeps the grid from flickering
            // when OnPaint redraws it.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // Set after InitializeComponent, so it replaces the designer's Control colour;
            // drawFrameRectangle erases frames with this colour.
            BackColor = SystemColors.Window;
            framePen  = new Pen(SystemColors.Highlight, 2);

            thumbSize = thumbSizeSet = 64;
            selectedIndex = -1;
            updateRowsCols();
        }

        public void Add(Image img)
        {
            Bitmap thumb;

            // The longer side becomes baseSize and the other side keeps the ratio through integer
            // division, e.g. a 300x200 image gives a 150x100 thumbnail.
            if( img.Width > img.Height )
                thumb = new Bitmap(img, baseSize, baseSize * img.Height / img.Width);
            else
                thumb = new Bitmap(img, baseSize * img.Width / img.Height, baseSize);

            this.images.Add(thumb);

            updateRowsCols();

            // 追加した画像だけ描いて、再描画の処理コストを減らす
            using (Graphics g = CreateGraphics())
            {
                drawOne(g, this.images.Count-1, false);
             }
        }

        // 画像を、指定したエリア内に、中心に収めるように描画する
        private void drawImageCenter(Graphics g, Image image, int x, int y, int w, int h)
        {
            float rateX = (float)w / image.Width;
            float rateY = (float)h / image.Height;
            // The smaller ratio fits the whole image in the box; e.g. a 150x100 image in a 44x44
            // box scales by 44/150 to 44x29.3 and is drawn 7.3 pixels below the box top.
            float rate = Math.Min(rateX, rateY);
            rateX = image.Width * rate;
            rateY = image.Height * rate;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.DrawImage(image, x+(w-rateX)/2, y+(h-rateY)/2, rateX, rateY);
        }

        // 四角形を（２Ｄピクセル分）描く／消す
        private void drawFrameRectangle(Graphics g, int x, int y, int w, int h, bool draw)
        {
            // A new erase pen is made on each call so it matches the current BackColor, and it is
            // disposed again after the single rectangle.
            frameErasePen  = new Pen(this.BackColor, 2);
            Pen p = draw ? framePen : frameErasePen;

            // The 2-pixel inset keeps the 2-pixel pen inside the cell, so a frame never spills
            // into a neighbouring cell.
            g.DrawRectangle(p, x+2, y+2, w-4, h-4);
            frameErasePen.Dispose();
        }

        // 全体の中から１個描く／消す
        private void drawOne(Graphics g, int index, bool selected)
        {
            int c = index % cols;
            int r = index / cols;

            // The image is centred in a thumbSize box inside its cell, shifted by padding and
            // drawn 20 pixels smaller; AutoScrollPosition.Y is zero or negative, so scrolling
            // moves rows up.
            drawImageCenter(g, (Image)images[index],
                c * gridSize + (gridSize - thumbSize) / 2 + padding,
                r * gridSize + (gridSize - thumbSize) / 2 + padding + AutoScrollPosition.Y,
                thumbSize - 20, thumbSize - 20);

            if (selected)
                drawFrame(g, index, true);
        }

        // １個の四角の回りに枠を描く／消す
        private void drawFrame(Graphics g, int index, bool draw)
        {
            int c = index % cols;
            int r = index / cols;
            drawFrameRectangle(g, c * gridSize,  r * gridSize + AutoScrollPosition.Y, gridSize, gridSize, draw);
        }

        // 枠の中にイメージを格子状に配置し直す
        private void updateRowsCols()
        {
            Size size = ClientSize;
            if (size.Width <= 0)
                return;

            // 横に並べる数を 横幅 / (thumbSize + 20) で求める
            thumbSize = thumbSizeSet;
            // thumbSize restarts from the requested size, so thumbnails grow back when the control
            // widens. E.g. a width of 300 with the default 64 gives 300/84 = 3 columns and
            // 100-pixel cells; 7 images then give 3 rows and a scroll height of 300. A width of 70
            // gives 1 column and shrinks thumbSize to 50.
            cols = ClientSize.Width / (thumbSize + 20);
            if (cols == 0)
                cols = 1;

            // １個のセルは、枠の横幅を均等に分割したもの
            gridSize = ClientSize.Width / cols;
            // 行数は、データ数を列数で割ったもの（ただし割り切れなければ +1 ）
            rows = images.Count / cols;
            if (images.Count % cols > 0) rows++;

            // 縮小表示サイズを格子より小さくする
            if (thumbSize > gridSize - 20) 
                thumbSize = gridSize - 20;
            AutoScrollMinSize = new Size(0, rows * gridSize);
        }

        // 選択された要素の index（選択されていなければ -1）を返す
        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        // サムネイルのサイズは、thumbSize プロパティで指定する
        public int ThumbnailSize
        {
            get { return thumbSize; }
            set { 
                thumbSize = thumbSizeSet = value;
                // With no thumbnails only the stored size changes; the layout is recomputed on the
                // next Add or resize.
                if (images.Count == 0) return;

                updateRowsCols();
                Invalidate();
            }
        }

        public void Clear()
        {
            // The thumbnails were created by Add and belong to this control. The frames go with
            // them, since their indices point into images.
            foreach (Image img in images)
                img.Dispose();
            this.images.Clear();
            this.FrameImageList.Clear();
            selectedIndex = -1;
            updateRowsCols();
            Invalidate();
        }

        public ArrayList FrameImageListGet()
        {
            return this.FrameImageList;
        }

        public int FrameImageListCount()
        {
            return this.FrameImageList.Count;
        }

        public void FrameImageListClear()
        {
            this.FrameImageList.Clear();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int startR, endR, id;
            // Clip coordinates are converted to content rows. E.g. scrolled 150 pixels down (Y =
            // -150), with a clip from 0 to 200, 100-pixel cells and 3 columns, rows 1 to 3 are
            // painted, which are indices 3 to 11.
            startR = (-AutoScrollPosition.Y + e.ClipRectangle.Y) / gridSize;
            endR = (-AutoScrollPosition.Y + e.ClipRectangle.Y + e.ClipRectangle.Height) / gridSize + 1;

            for (id = startR * cols; id < Math.Min(endR * cols, images.Count); id++)
            {
                drawOne(e.Graphics, id, false);
            }
            // The second pass redraws the same range and frames only selectedIndex.
            for (id = startR * cols; id < Math.Min(endR * cols, images.Count); id++)
            {
                drawOne(e.Graphics, id, id == this.selectedIndex);
            }

            // Ctrl-selected frames are drawn last, over every framed item whatever the clip range.
            foreach (int item in this.FrameImageList)
            {
                drawOne(e.Graphics, item, true);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            updateRowsCols();
            Invalidate(); // ==> OnPaint
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Form1.actionState == (int)Form1.ActionState.ActionEnd) return;
            if (this.keyStatus == (int)CtrlKey.CtrlKeyDown)
            { 
                Console.WriteLine("------111------");
            }
            else
            {
                Console.WriteLine("------222-----");
            }

            // Maps the click to a cell in content coordinates; e.g. X 250 and Y 30 while scrolled
            // 150 down, with 100-pixel cells and 3 columns, gives column 2, row 1, index 5.
            int c = e.X / gridSize;
            int r = (e.Y - AutoScrollPosition.Y) / gridSize;
            int index = r * cols + c;
            // Clicks right of the last column or below the last thumbnail are ignored.
            if (c >= cols || index > images.Count - 1) return;

            // Clicking the current selection skips this redraw and goes straight to the Ctrl
            // handling below.
            if (index != selectedIndex)
            {
                Graphics g = CreateGraphics();
                
                try
                {
                    if (selectedIndex != -1)
                    {   // 以前選ばれていたものの選択を解除する
                        drawFrame(g, selectedIndex, false);   // 枠を消す
                        drawOne(g, selectedIndex, false);
                    }


                    selectedIndex = index;      // 選択を更新
                    drawOne(g, selectedIndex, true);    // 新たな選択を描く
                }
                finally
                {
                    g.Dispose();
                }
            }

            Graphics g2 = CreateGraphics();
            try
            {
                // Runs after selectedIndex is updated; with Ctrl held it toggles index in
                // FrameImageList, and the single frame just drawn is erased, leaving only the Ctrl
                // frames.
                Select_FramePic(index);

                if (this.keyStatus == (int)CtrlKey.CtrlKeyDown)
                {
                    drawFrame(g2, this.selectedIndex, false);   // 枠を消す
                }
                foreach (int item in this.FrameImageList)
                {
                    drawOne(g2, item,  true);
                }
            }
            finally
            {
                g2.Dispose();
            }

            base.OnMouseDown(e);
        }

        private void Select_FramePic(int newSelected)
        {
            int val = 0;

            // While a download (state 3) goes through the frames, they stay as they are.
            if (this.keyStatus != (int)CtrlKey.CtrlKeyDown || Form1.actionState == 3)
            {
                return;
            }

            // When the index is found, val is its position in the list and the entry is removed;
            // otherwise the index is appended, so each Ctrl-click toggles that frame.
            if (FramePic_FreqSelected(newSelected, ref val))
            {
                if (val < 0)
                {
                    return;
                }
                this.FrameImageList.RemoveAt(val);
            }
            else
            {
                this.FrameImageList.Add(newSelected);
            }
        }

        private bool FramePic_FreqSelected(int newSelected, ref int val)
        {
            bool ret = false;
            if (this.FrameImageList.Count == 0) return ret;

            // val counts the items passed before the match, so on a true result it is the match's
            // position; the caller must start it at 0.
            foreach (int item in this.FrameImageList)
            {
                if (item == newSelected)
                {
                    ret = true;
                    break;
                }
                val++;
            }
            return ret;
        }

        private bool FramePic_Selected(int selectedIndex)
        {
            bool ret = false;
            if (this.FrameImageList.Count == 0) return ret;

            foreach (int item in this.FrameImageList)
            {
                if (item == selectedIndex)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Replaces the Ctrl frames with indices 0 to countFound-1 and draws each one framed at
        /// once; countFound must not exceed the number of thumbnails, because drawOne reads images
        /// by index.
        /// </summary>
        public void AllSelectImage(int countFound)
        {
            FrameImageListClear();
            using (Graphics g  = this.CreateGraphics())
            {
                for (int i = 0; i < countFound; i++)
                {
                    drawOne(g, i, true);
                    this.FrameImageList.Add(i);
                }
            }
        }

        private void ThumViewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed while Ctrl is down sets the state, so Ctrl-clicks only work when
            // this control has keyboard focus.
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                this.keyStatus = (int)CtrlKey.CtrlKeyDown;
            }
        }

        private void ThumViewer_KeyUp(object sender, KeyEventArgs e)
        {
            // Only releasing the Ctrl key clears the Ctrl state.
            if (e.KeyCode == Keys.ControlKey)
                this.keyStatus = (int)CtrlKey.CtrlKeyUp;
        }

        private void ThumViewer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void ThumViewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        #region コンポーネント デザイナで生成されたコード 
        /// <summary> 
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // The thumbnails and the frame pen belong to this control, so they are freed with
                // it.
                foreach (Image img in images)
                    img.Dispose();
                framePen.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ThumViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "ThumViewer";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ThumViewer_MouseDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ThumViewer_KeyUp);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ThumViewer_MouseUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ThumViewer_KeyDown);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
