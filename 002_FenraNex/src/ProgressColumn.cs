/*
 * Defines a DataGridView image column whose cells draw a progress bar with state text. The cell
 * value is read as a ProgressValue with Percent and State. Formatting returns a shared blank 1x1
 * image, so the base image cell has nothing to draw. Paint lets the base class draw the background
 * and borders but not the content, then fills a bar sized to the percentage and draws the text
 * over it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace FenraNex
{
    public class DataGridViewProgressColumn : DataGridViewImageColumn
	{
		public DataGridViewProgressColumn()
		{
			this.CellTemplate = new DataGridViewProgressCell();
		}
	}


    /// <summary>
    /// This class represents a DataGridViewCell which draws a progress bar
    /// </summary>
    internal class DataGridViewProgressCell : DataGridViewImageCell
	{
		//
		// Internally uses a 1x1 image
		//
		static Image _EmptyImage;
		/// <summary>
		/// This format centres text vertically only; horizontal placement stays at the default.
		/// </summary>
		static StringFormat _StrFmt;

		static DataGridViewProgressCell()
		{
			_EmptyImage = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			_StrFmt = new StringFormat();
			_StrFmt.LineAlignment = StringAlignment.Center;
		}

		public DataGridViewProgressCell() 
			: base()
		{
			this.ValueType = typeof(Int32);
		}

		protected override object GetFormattedValue(object value, int rowIndex, 
			ref DataGridViewCellStyle cellStyle, 
			TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, 
			DataGridViewDataErrorContexts context)
		{
			// The shared blank image is returned whatever the value, and the real content comes
			// from Paint.
			return _EmptyImage;
		}

		/// <summary>
		/// Method that paints the cell. Draws a progress bar with the state and percentage text
		/// </summary>
		protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, 
			int rowIndex, DataGridViewElementStates cellState, 
			object value, object formattedValue, string errorText, 
			DataGridViewCellStyle cellStyle,
			DataGridViewAdvancedBorderStyle advancedBorderStyle, 
			DataGridViewPaintParts paintParts)
		{
			//
			// Obtain the progress value of the cell
			//
			ProgressValue progressVal = (ProgressValue)value;
			// A null value draws as 0 percent with no state text.
			int percentage = (progressVal == null) ? 0 : progressVal.Percent;
			String state = (progressVal == null) ? "" : (" " + progressVal.State);
			// For example, 45 percent becomes 0.45.
			float dataWidth = (float)percentage / 100;

			string str;

			using (Brush backColorBrush = new SolidBrush(cellStyle.BackColor))
			using (Brush foreColorBrush = new SolidBrush(cellStyle.ForeColor))
			{

				//
				// Draws the cell grid
				//
				base.Paint(g, clipBounds, cellBounds,
					rowIndex, cellState, value, formattedValue, errorText,
					cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

				// A bar is drawn only for a positive percentage; zero or a negative value draws
				// text only.
				if (dataWidth > 0)
				{
					// Draw the progress bar and the text
					using (Brush colorBrush = new SolidBrush(Color.FromArgb(163, 189, 242)))
					{
						// The bar is inset 2 px: in a cell 200 px wide, 45 percent gives 0.45 ×
						// 200 − 4 = 86 px.
						g.FillRectangle(colorBrush, cellBounds.X + 2, cellBounds.Y + 2,
							Convert.ToInt32((dataWidth * cellBounds.Width) - 4), cellBounds.Height - 4);
					}

					str = state;
					if (percentage >= 0)
						str += "  " + percentage + "%";
					g.DrawString(str, cellStyle.Font, foreColorBrush, cellBounds, _StrFmt);
				}
				else
				{
					// draw only the text
					str = state;
					// A negative percentage shows the state text without a percent figure.
					if (percentage >= 0)
						str += "  " + percentage + "%";
					// Only in this text-only branch does the current row use SelectionForeColor.
					if (this.DataGridView.CurrentRow != null && this.DataGridView.CurrentRow.Index == rowIndex)
					{
						using (Brush brush = new SolidBrush(cellStyle.SelectionForeColor))
							g.DrawString(str, cellStyle.Font, brush, cellBounds, _StrFmt);
					}
					else
						g.DrawString(str, cellStyle.Font, foreColorBrush, cellBounds, _StrFmt);
				}

			}
		}
	}

}
