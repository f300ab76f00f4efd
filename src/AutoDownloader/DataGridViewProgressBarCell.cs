/*
 * Draws an int cell value as a green bar sized between Mimimum and Maximum, with no text; the
 * range is kept per cell and copied by Clone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoCatcher.AutoDownloader
{
	/// <summary>
	/// int の Value を Mimimum から Maximum までのバーで描くセル
	/// </summary>
	public class DataGridViewProgressBarCell : DataGridViewTextBoxCell
	{
		private int maximum = 100;
		private int mimimum = 0;

		public int Maximum
		{
			get { return maximum; }
			set { maximum = value; }
		}

		public int Mimimum
		{
			get { return mimimum; }
			set { mimimum = value; }
		}

		/// <summary>
		/// base.Clone yields a cell holding the defaults 100 and 0, so the range is copied here.
		/// </summary>
		public override object Clone()
		{
			DataGridViewProgressBarCell cell = (DataGridViewProgressBarCell)base.Clone();
			cell.Maximum = this.Maximum;
			cell.Mimimum = this.Mimimum;
			return cell;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
			DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
			DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			// 背景と枠だけ描き、値は文字でなくバーで描く
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText,
				cellStyle, advancedBorderStyle, paintParts);
			// Skips non-int values and an empty or inverted range, which also rules out division
			// by zero; a 180-wide cell with Maximum 8 and value 4 fills 175*4/8 = 87 pixels.
			if (!(value is int) || maximum <= mimimum) return;

			int v = Math.Max(mimimum, Math.Min(maximum, (int)value));
			graphics.FillRectangle(Brushes.LimeGreen, cellBounds.X + 2, cellBounds.Y + 2,
				(cellBounds.Width - 5) * (v - mimimum) / (maximum - mimimum), cellBounds.Height - 5);
		}
	}
}
