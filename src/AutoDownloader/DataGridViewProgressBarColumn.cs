/*
 * A DataGridView text column whose cells are DataGridViewProgressBarCell objects. The CellTemplate
 * setter rejects any other cell type, so the casts in Maximum and Mimimum hold for the template.
 * Both properties keep their value on the template, from which the grid builds cells for rows
 * added later. A changed value is also pushed into this column's cell of each existing row.
 */
using System;
using System.Windows.Forms;

namespace PhotoCatcher.AutoDownloader
{
	/// <summary>
	/// DataGridViewProgressBarColumn の概要の説明です。
	/// </summary>
	public class DataGridViewProgressBarColumn : DataGridViewTextBoxColumn
	{
		public DataGridViewProgressBarColumn()
		{
			this.CellTemplate = new DataGridViewProgressBarCell();
        }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set {
                // Checked here because the property getters below cast the template without a
                // check; a null value also fails this test and throws.
                if(!(value is DataGridViewProgressBarCell))
                    throw new System.InvalidCastException(
                        "DataGridViewProgressBarCellオブジェクトを指定してください。");
                base.CellTemplate = value;
            } // set
        } // CellTemplate

        
        public int Maximum
        {
            get { return ((DataGridViewProgressBarCell)CellTemplate).Maximum; }
            set {
                // An unchanged value returns early and skips the walk over every row.
                if (this.Maximum == value) return;
                ((DataGridViewProgressBarCell)CellTemplate).Maximum = value;
                if (this.DataGridView != null) {
                    int n = this.DataGridView.RowCount;
                    for (int i = 0; i < n; i++) {
                        // SharedRow reads the row without unsharing it, so updating a large grid
                        // does not create a separate row object for each row.
                        DataGridViewRow r = this.DataGridView.Rows.SharedRow(i);
                        ((DataGridViewProgressBarCell)r.Cells[this.Index]).Maximum = value;
                    } // for
                } // if
            } // set
            
        }

        public int Mimimum
        {
            get { return ((DataGridViewProgressBarCell)CellTemplate).Mimimum; }
            set {
                if (this.Mimimum == value) return;
                ((DataGridViewProgressBarCell)CellTemplate).Mimimum = value;
                if (this.DataGridView != null)
                {
                    int n = this.DataGridView.RowCount;
                    for (int i = 0; i < n; i++)
                    {
                        DataGridViewRow r = this.DataGridView.Rows.SharedRow(i);
                        ((DataGridViewProgressBarCell)r.Cells[this.Index]).Mimimum = value;
                    } // for
                } // if
            } // set
        }

    }
}
