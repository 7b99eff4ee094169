/*
 * Supplies Windows Forms controls: a grid whose text editors are forced read-only, a label and a
 * picture box that accept a transparent back color, and a grid column whose cells treat row 0
 * specially. In row 0 the cell holds a DocumentType. It is painted with a color chosen per type
 * and shown by its name, and its combo box editor is owner-drawn and offers Invoice and
 * PurchaseOrder. Other rows edit and show plain text. The cell's Paint and the drop-down's item
 * drawing use the same colors for each type.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Printing;
using log4net;

namespace PrintProcessor
{
	#region RODataGridView
	public class RODataGridView : DataGridView
	{
		#region Constructors
		public RODataGridView()
			: base()
		{
			// Subscribing in the constructor means every text box editor this grid opens is made
			// read-only, so a cell's text can't be typed over.
			EditingControlShowing += onEditingControlShowing;
		}
		#endregion

		#region Event Handlers
		private void onEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			// Only text box editors are changed; other editing controls, such as combo boxes, pass
			// through as they are.
			if (e.Control is TextBox)
			{
				TextBox tb = e.Control as TextBox;
				tb.ReadOnly = true;
			}
		}
		#endregion

	}
	#endregion
	#region TransparentLabel

	public class TransparentLabel : Label
	{
		public TransparentLabel()
			: base()
		{
			// SupportsTransparentBackColor must be enabled before BackColor is set to
			// Color.Transparent, because the BackColor setter throws for a transparent color when
			// the style is off.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}
	}

	#endregion

	#region TransparentPictureBox

	class TransparentPictureBox : PictureBox
	{
		public TransparentPictureBox()
			: base()
		{
			// UserPaint is turned on together with transparency support, and it is set before the
			// transparent color is assigned, in the same order as TransparentLabel.
			SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}

		public void SetBackColor(Color value)
		{
		}
	}

	#endregion

	#region ValueDataGridViewColumn

	public class ValueDataGridViewColumn : DataGridViewColumn
	{
		/// <summary>
		/// Every cell in this column is created from a ValueDataGridViewCell template, so the row 0
		/// handling below applies to the whole column.
		/// </summary>
		public ValueDataGridViewColumn()
			: base(new ValueDataGridViewCell())
		{
		}
	}

	#endregion
	#region ValueDataGridViewCell

	public class ValueDataGridViewCell : DataGridViewTextBoxCell
	{
		#region Constructors
		public ValueDataGridViewCell() 		{}
		#endregion
		#region Private Members
		private ILog m_Logger = LogManager.GetLogger(typeof(ValueDataGridViewCell));
		#endregion
		#region Public Methods
		public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
			  DataGridViewCellStyle dataGridViewCellStyle)
		{
			// Set the value of the editing control to the current cell value.
			base.InitializeEditingControl(rowIndex, initialFormattedValue,
				dataGridViewCellStyle);

			// In row 0 the editing control is treated as a combo box of document types, and in
			// other rows as a text box.
			if(rowIndex == 0)
			{
				DataGridViewComboBoxEditingControl ctrl =
					DataGridView.EditingControl as DataGridViewComboBoxEditingControl;
				
				// The grid reuses one combo box editing control across edits. The style, the
				// owner-draw handler and the two items are therefore set up only when the control
				// holds no items yet; on later edits the list is just opened.
				if (ctrl.Items.Count == 0)
				{
					ctrl.DropDownStyle = ComboBoxStyle.DropDownList;
					ctrl.DrawMode = DrawMode.OwnerDrawFixed;
					ctrl.DrawItem += new DrawItemEventHandler(onDrawComboItem);
					ctrl.ValueMember = "Name";
					ctrl.Items.Add(DocumentType.Invoice);
					ctrl.Items.Add(DocumentType.PurchaseOrder);
				}
				else
				{
					ctrl.DroppedDown = true;
				}
				// Selects the cell's current DocumentType so that the editor starts on it.
				ctrl.SelectedItem = this.Value;
			}
			else
			{
				TextBox textCtrl = DataGridView.EditingControl as TextBox;
				// Other rows are edited as plain text, seeded from the cell value's ToString.
				textCtrl.Text = Convert.ToString(this.Value);
			}
		}
		#endregion


		#region Paint
		protected override void Paint(Graphics graphics,
			Rectangle clipBounds, Rectangle cellBounds,
			int rowIndex, DataGridViewElementStates cellState,
			object value, object formattedValue, string errorText,
			DataGridViewCellStyle cellStyle,
			DataGridViewAdvancedBorderStyle advancedBorderStyle,
			DataGridViewPaintParts paintParts)
		{
			try
			{
				bool bRet = false;

				// Row 0 holds a DocumentType, so it gets per-type colors and is displayed by its
				// Name.
				if(rowIndex == 0)
				{
					// If value is not a DocumentType, the cast throws, and the catch below logs
					// the error instead of painting the cell.
					DocumentType type = (DocumentType)value;

					if( type == DocumentType.PurchaseOrder)
					{
						cellStyle.BackColor = Color.FromArgb( 216,87,2);
						cellStyle.ForeColor = Color.White;
					}
					else if( type == DocumentType.Invoice)
					{
						cellStyle.BackColor = Color.FromArgb(0, 111, 162);
						cellStyle.ForeColor = Color.White;
					}

					// Replacing formattedValue makes the base painter draw the type's Name instead
					// of the value's default text.
					formattedValue = type.Name;
				}
				
				if(!bRet)
					base.Paint(graphics, clipBounds, cellBounds, rowIndex,
					  cellState, value, formattedValue, errorText,
					  cellStyle, advancedBorderStyle, paintParts);
			}
			catch(Exception ex)
			{
				// Exceptions are logged rather than rethrown, so a failure in one cell does not
				// stop the rest of the grid from painting.
				m_Logger.Error("Paint failed", ex);
			}
		}
		#endregion

		
		#region Public Properties
		public override Type EditType
		{
			get
			{
				// Row 0 reports no editing control type, and all other rows use the standard text
				// box editing control.
				return (OwningRow.Index == 0) ? null : typeof(DataGridViewTextBoxEditingControl);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Owner-draw handler for the document-type drop-down. It fills each item with the same
		/// per-type color that Paint uses and writes the type name in white at the item's top-left
		/// corner.
		/// </summary>
		private void onDrawComboItem(object sender, DrawItemEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;

			e.DrawBackground();

			// Index is -1 when there is no item to draw, and then only the background is painted.
			if (e.Index >= 0)
			{
				Brush brush = null;
				try
				{
					DocumentType type = (DocumentType)(sender as ComboBox).Items[e.Index];
					Brush tbrush = Brushes.Black;

					if( type == DocumentType.PurchaseOrder)
					{
						brush = new SolidBrush(Color.FromArgb(216,87,2));
						tbrush = Brushes.White;
					}
					else
					{
						brush = new SolidBrush(Color.FromArgb(0, 111, 162));
						tbrush = Brushes.White;
					}

					if(brush != null)
						e.Graphics.FillRectangle(brush,e.Bounds);

					e.Graphics.DrawString(type.Name, (sender as Control).Font, tbrush, e.Bounds.X, e.Bounds.Y);

				}
				catch (Exception ex)
				{
					m_Logger.Error("onDrawRelationComboItem() failed", ex);
				}
				finally
				{
					// The SolidBrush is created for each item and released here; Brushes.White is
					// a shared system brush and is never disposed.
					if(brush != null)
						brush.Dispose();
				}
			}
		}

		#endregion
	}
	#endregion
}
