/*
 * Builds a modal WinForms dialog in one of two modes. In selection mode it shows one button per
 * answer and records the index that was clicked. In value mode it shows a text box with an OK
 * button and records the typed text. Each constructor fixes the mode, stores the default answer
 * first, lays out the controls, centers the window on a point shared by all dialogs, and starts an
 * auto-close timer if a timeout is given. The window refuses to close until a click or the timer
 * detaches the closing handler and sets DialogResult. The caller then reads Selection or Value,
 * and reading the property of the other mode throws.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Zentevik.FlexUnit.Interactive
{
	/// <summary>
	/// Dialog that asks the user to pick an answer or to enter a value.
	/// </summary>
	internal class QueryDialog : Form
	{ 
		private enum Mode { Selection, Value };
		/// <summary>
		/// Set by the constructor; it decides which of Selection or Value may be read and which
		/// field AnswerClick fills.
		/// </summary>
		private Mode mode;

		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.TextBox txtValue;
		private uint answerSelected;

		/// <summary>
		/// Static, so every dialog in the process shares it: QueryDialog_Move updates it and the
		/// next dialog opens centered on it. The value (0,0) means it has not been set yet.
		/// </summary>
		private static Point pointPrevCenter = new Point(0, 0);
		private System.Windows.Forms.Timer autoCloseTimer;
		private System.ComponentModel.IContainer components;

		#region Constructors
		/// <summary>
		/// Layout in pixels. The message box sits at 13,13 and is 367x98, so its Bottom is 111 and
		/// the controls below it start at 111 + BUTTON_SPACING = 117.
		/// </summary>
		private const int WINDOW_MARGIN = 13;
		private const int BUTTON_MIN_WIDTH = 70;
		private const int BUTTON_HEIGHT = 23;
		private const int BUTTON_SPACING = 6;
		private const int VALUE_HEIGHT = 18;
		private string answerValue;

		public QueryDialog(
			int timeout,
			string title,
			string msg,
			string defaultAnswer)
		{
			mode = Mode.Value;
			// The default stands until OK is clicked, so a timeout gives it back.
			answerValue = defaultAnswer;
			InitDialog(title);

			SetMessage(msg);
			AddValueField(defaultAnswer);

			this.SuspendLayout();

			// Move to previous location
			Point newPoint = pointPrevCenter;
			// Shifts by half the window size so the shared point becomes this window's center; in
			// value mode only a negative Y is clamped.
			newPoint.Offset(-(Width / 2), -(Height / 2));
			if( newPoint.Y < 0 )
			{
				newPoint.Y = 0; // Top of dialog must be visible!
			}
			Location = newPoint;

			// A timeout of zero or less leaves the timer stopped, so the dialog waits for OK;
			// otherwise the Interval is in milliseconds.
			if (timeout>0)
			{
				autoCloseTimer.Interval = timeout;
				autoCloseTimer.Start();
			}
			this.ResumeLayout();
			this.BringToFront();
		}

		public QueryDialog(
			int timeout,
			string title,
			string msg,
			SelectionMode modeSelection,
			uint defaultAnswer,
			params string[] answers)
		{
			mode = Mode.Selection;
			// The default stands until a button is clicked, so a timeout gives it back.
			answerSelected = defaultAnswer;
			InitDialog(title);

			SetMessage(msg);
			
			// Only Buttons is handled; any other mode throws NotSupportedException from the
			// constructor, before the window is shown.
			switch( modeSelection )
			{
				case SelectionMode.Buttons:
					AddButtons( answers, defaultAnswer );
					break;
				default:
					throw new NotSupportedException("Selection mode " + modeSelection + " is not supported");
			}

			this.SuspendLayout();

			// Move to previous location
			Point newPoint = pointPrevCenter;
			newPoint.Offset(-(Width / 2), -(Height / 2));
			// Both coordinates are clamped so the top-left corner never lies left of or above the
			// screen origin.
			if (newPoint.X < 0)
			{
				newPoint.X = 0;
			}
			if (newPoint.Y < 0)
			{
				newPoint.Y = 0;
			}
			Location = newPoint;

			if (timeout>0)
			{
				autoCloseTimer.Interval = timeout;
				autoCloseTimer.Start();
			}
			this.ResumeLayout();
			this.TopMost = true;
		}

		#endregion

		#region Properties
		public uint Selection
		{
			get
			{
				// Throws InvalidOperationException when the dialog was built for value entry.
				if( mode != Mode.Selection )
				{
					throw new InvalidOperationException("Selection not valid when the dialog is not in \"selection\" mode");
				}
				return answerSelected;
			}
		}

		public string Value
		{
			get
			{
				if( mode != Mode.Value )
				{
					throw new InvalidOperationException("Value not valid when the dialog is not in \"value-entry\" mode");
				}
				return answerValue;
			}
		}
		#endregion

		#region Private Methods
		private static Point Center( Rectangle rect )
		{
			return new Point((rect.Left+rect.Right)/2, (rect.Top+rect.Bottom)/2);
		}

		private void InitDialog(string title)
		{
			// A zero X counts as unset, so the first dialog starts at the center of the primary
			// screen.
			if (pointPrevCenter.X==0)
			{
				// initial location
				pointPrevCenter = Center( Screen.PrimaryScreen.Bounds );
			}

			// Must run before Text, Icon and the controls are set, since it creates txtMessage and
			// the timer.
			InitializeComponent();
			
			Text = title;
			Icon = new System.Drawing.Icon( Assembly.GetExecutingAssembly().GetManifestResourceStream("Zentevik.FlexUnit.Interactive.q.ico"));
			FormClosing += new FormClosingEventHandler(QueryDialog_FormClosing);
		}

		private void QueryDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Cancels every close request while this handler is attached; AnswerClick and the
			// timer detach it first, so only they can close the window.
			e.Cancel=true;
		}

		private void SetMessage(string msg)
		{
			txtMessage.Text = msg;
			txtMessage.SelectionStart = 0;
			txtMessage.SelectionLength = 0;
		}

		private void AddButtons( string[] answers, uint defaultAnswer )
		{
			for( int num=0; num<answers.Length; num++ )
			{
				Button button = new Button();
				button.UseVisualStyleBackColor = true;
				// Buttons stack downward, each 29 pixels below the one before: with the message
				// Bottom at 111, button 0 is at y=117 and button 1 at y=146.
				button.Location = new System.Drawing.Point(QueryDialog.WINDOW_MARGIN, txtMessage.Bottom + QueryDialog.BUTTON_SPACING + num*(QueryDialog.BUTTON_SPACING+QueryDialog.BUTTON_HEIGHT));
				// Buttons span the width between the margins.
				button.Size = new System.Drawing.Size(ClientSize.Width-2*QueryDialog.WINDOW_MARGIN, QueryDialog.BUTTON_HEIGHT);
				button.TabIndex = num;
				// The index is stored as a boxed uint because AnswerClick unboxes the Tag with a
				// uint cast.
				button.Tag = (uint) num;
				
				button.Text = answers[num];
				button.Click += new System.EventHandler(this.AnswerClick);
				Controls.Add(button);

				// The default button becomes the Enter-key target; a defaultAnswer outside the
				// answers leaves no AcceptButton.
				if( num==defaultAnswer )
				{
					this.AcceptButton = button;
					button.Focus();
				}
				
				// Each button adds 29 to the client height, so two answers make it 125 + 58 = 183.
				ClientSize += new System.Drawing.Size(0,QueryDialog.BUTTON_HEIGHT + QueryDialog.BUTTON_SPACING);
			}
		}

		private void AddValueField(string defaultAnswer)
		{
			txtValue = new TextBox();
			txtValue.Location = new Point(
				WINDOW_MARGIN,
				txtMessage.Bottom + BUTTON_SPACING );
			// The text box and the OK button share one row: the box is 394 - 26 - 70 - 6 = 292
			// wide, and OK sits at x = 394 - 13 - 70 = 311.
			txtValue.Size = new Size(
				ClientSize.Width-2*QueryDialog.WINDOW_MARGIN - QueryDialog.BUTTON_MIN_WIDTH - QueryDialog.BUTTON_SPACING,
				VALUE_HEIGHT );
			txtValue.TabIndex = 0;
			txtValue.Text = defaultAnswer;

			Button button = new Button();
			button.UseVisualStyleBackColor = true;
			button.Location = new Point(ClientSize.Width - QueryDialog.WINDOW_MARGIN - QueryDialog.BUTTON_MIN_WIDTH, txtMessage.Bottom + QueryDialog.BUTTON_SPACING );
			button.Size = new Size(QueryDialog.BUTTON_MIN_WIDTH, QueryDialog.BUTTON_HEIGHT);
			button.TabIndex = 1;
			button.Tag = 0;	
			button.Text = "OK";
			button.Click += new System.EventHandler(this.AnswerClick);

			// Pressing Enter in the text box clicks OK, which stores the text.
			AcceptButton = button;

			ClientSize += new Size(0,Math.Max( QueryDialog.BUTTON_HEIGHT, VALUE_HEIGHT) + QueryDialog.BUTTON_SPACING );

			Controls.Add(button);
			Controls.Add(txtValue);
			txtValue.Focus();
		}

		private void AnswerClick(object sender, System.EventArgs e)
		{
			this.autoCloseTimer.Stop();
			FormClosing -=new FormClosingEventHandler(QueryDialog_FormClosing);
			if( mode==Mode.Selection )
			{
				// The cast matches the boxed uint that AddButtons stored in the Tag.
				answerSelected = (uint) ((Button) sender).Tag;
			}
			else
			{
				// The text is copied only on OK, so after a timeout Value keeps defaultAnswer.
				answerValue = this.txtValue.Text;
			}

			// Setting DialogResult on a modal form closes it, and the closing handler is already
			// detached.
			DialogResult = DialogResult.OK;
		}
		#endregion

		#region Misc Stuff
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.autoCloseTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// txtMessage
			// 
			this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtMessage.CausesValidation = false;
			this.txtMessage.Cursor = System.Windows.Forms.Cursors.Default;
			this.txtMessage.Location = new System.Drawing.Point(13, 13);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.ShortcutsEnabled = false;
			this.txtMessage.Size = new System.Drawing.Size(367, 98);
			this.txtMessage.TabIndex = 65535;
			this.txtMessage.TabStop = false;
			// 
			// autoCloseTimer
			// 
			this.autoCloseTimer.Tick += new System.EventHandler(this.autoCloseTimer_Tick);
			// 
			// QueryDialog
			// 
			this.ClientSize = new System.Drawing.Size(394, 125);
			this.Controls.Add(this.txtMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QueryDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Move += new System.EventHandler(this.QueryDialog_Move);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Form Events
		private void QueryDialog_Move(object sender, System.EventArgs e)
		{
			// Records this window's center so the next dialog opens where this one was moved to.
			pointPrevCenter = Center(this.Bounds);
		}

		private void autoCloseTimer_Tick(object sender, System.EventArgs e)
		{
			// No answer is stored here, so Selection and Value keep the default answer.
			this.autoCloseTimer.Stop();
			this.FormClosing -=new FormClosingEventHandler(QueryDialog_FormClosing);
			// Cancel still ends ShowDialog; the caller can tell a timeout from a click only by
			// checking DialogResult.
			DialogResult = DialogResult.Cancel;
		}
		#endregion
		#endregion
	}
}
