using System.Diagnostics;
namespace Zentevik.FlexUnit.Interactive
{
	/**
     * <summary>This class offers helper functions to ask the user questions.
     * The questions are asked via an interactive dialog box. Each question
     * and the answer given are written to the log.</summary>
     */
	static public class Ask
	{
		#region Constructors
		#region Public Methods
#pragma warning disable 1573
		/**
	 * Asks the user to pick a selection from the available answers
	 * displayed in the dialog mode specified.
	 * @param timeout When greater than 0, the dialog closes itself
	 * after this many milliseconds.
	 * @param msg The prompt above the available answers.
	 * @param mode How the answers are presented; only
	 * SelectionMode.Buttons is supported.
	 * @param defaultAnswer The index of the answer that is the default button.
	 * @param answers Any number of string arguments representing the
	 * acceptable answers.
	 * @return The array-index of the answer selected.
	 *
	 * @see SelectionMode
		 */
		public static uint Selection(int timeout, //!NoComment
			string msg, //!NoComment
			SelectionMode mode, //!NoComment
			uint defaultAnswer, //!NoComment
			params string[] answers)
			//!NoComment
#pragma warning restore 1573
		{
			// execute and obtain answer
			uint answer = SelectionDialog(timeout,msg,mode,defaultAnswer,answers);

			// log the question and the response
			Flex.Logger.Info("ASKSEL:\t" + msg);
			// Every option is logged with its index so the log alone shows what the returned index
			// meant.
			for (int index = 0; index<answers.Length;++index)
			{
				Flex.Logger.Info("OPTION:\t["+index +"] "+answers[index]);
			}
			// The answer indexes answers directly, so it must be below answers.Length; on a
			// timeout the dialog returns defaultAnswer.
			Flex.Logger.Info("ANSWER:\t=> ["+answer +"] "+answers[answer]);

			// The answer is returned only after logging, so the log holds the question even if the
			// caller fails right after.
			return answer;
		}

		/**
		 * Calls Selection with a given mode and default answer
		 * @param msg selection prompt
		 * @param mode no selection mode
		 * @param defaultAnswer selected by default
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection( //!NoComment
			string msg, //!NoComment
			SelectionMode mode, //!NoComment
			uint defaultAnswer, //!NoComment
			params string[] answers)
		{
			// A timeout of 0 means the dialog never closes on its own.
			return Selection( 0, msg, mode, defaultAnswer, answers );
		}
		
		/**
		 * Calls Selection with a given timeout and mode, leaving out defaultAnswer
		 * @param timeout dialog timeout
		 * @param msg selection prompt
		 * @param mode no selection mode
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			int timeout, //!NoComment
			string msg, //!NoComment
			SelectionMode mode, //!NoComment
			params string[] answers)
		{
			// Default answer 0 makes the first answer the accept button.
			return Selection( timeout, msg, mode, 0, answers );
		}

		/**
		 * Calls Selection with a given mode, leaving out defaultAnswer and timeout
		 * @param msg selection prompt
		 * @param mode no selection mode
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			string msg, //!NoComment
			SelectionMode mode, //!NoComment
			params string[] answers)
		{
			// No timeout and the first answer as default.
			return Selection( 0, msg, mode, 0, answers );
		}
		
		/**
		 * Calls Selection with a given timeout and defaultAnswer (buttons only)
		 * @param timeout dialog timeout
		 * @param msg selection prompt
		 * @param defaultAnswer selected by default
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			int timeout, //!NoComment
			string msg, //!NoComment
			uint defaultAnswer, //!NoComment
			params string[] answers)
		{
			// Buttons is the only mode the dialog accepts; any other mode throws
			// NotSupportedException.
			return Selection( timeout, msg, SelectionMode.Buttons, defaultAnswer, answers );
		}

		/**
		 * Calls Selection with a given default answer (buttons only), leaving out timeout
		 * @param msg selection prompt
		 * @param defaultAnswer selected by default
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			string msg, //!NoComment
			uint defaultAnswer, //!NoComment
			params string[] answers)
		{
			// No timeout; the given default becomes the accept button.
			return Selection( 0, msg, SelectionMode.Buttons, defaultAnswer, answers );
		}
		
		/**
		 * Calls Selection with a timeout and shows the options as buttons
		 * @param timeout timeout after which the dialog is no longer shown
		 * @param msg message
		 * @param answers selectable answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			int timeout, //!NoComment
			string msg, //!NoComment
			params string[] answers)
		{
			// The first answer is the default; the dialog may close on its own after timeout
			// milliseconds.
			return Selection( timeout, msg, SelectionMode.Buttons, 0, answers );
		}

		/**
		 * Prompts with a message and options as buttons
		 * @param msg selection prompt
		 * @param answers possible answers
		 * @return answer/selection
		 * @see #Selection(int, string, Zentevik.FlexUnit.Interactive.SelectionMode, uint, string[])</code>
		 */
		public static uint Selection(
			string msg, //!NoComment
			params string[] answers)
		{
			// Simplest form: buttons, first answer as default, no timeout.
			return Selection( 0, msg, SelectionMode.Buttons, 0, answers );
		}

		/**
		 * Asks a yes-or-no question with a given timeout, and defaults to the given answer.
		 * @param timeout Timeout, in milliseconds, after which the dialog automatically closes
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @param defaultAnswer The default answer.
		 * @return {@link Answer} The response chosen by the user.
		 */
		public static Answer YesOrNo(
			int timeout,
			string msg, //!NoComment
			Answer defaultAnswer)
		{
			// The button order is fixed as Yes then No, so Yes maps to index 0 and anything else
			// to index 1.
			uint defaultSelection = (defaultAnswer==Answer.Yes)?0u:1u;
			uint selection = Selection( timeout, msg,
				SelectionMode.Buttons,
				defaultSelection,
				"Yes", 
				"No"
				);
			// The index maps back by position; a timeout returns defaultSelection, so it reads as
			// defaultAnswer.
			return (selection==0) ? Answer.Yes : Answer.No;
		}

		/**
		 * Asks a yes-or-no question, and defaults to the given answer, with no timeout for the dialog.
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @param defaultAnswer {@link Answer} The default answer.
		 * @return {@link Answer} The response chosen by the user.
		 */
		public static Answer YesOrNo(
			string msg, //!NoComment
			Answer defaultAnswer)
		{
			// A timeout of 0 keeps the question open until the user answers.
			return YesOrNo( 0, msg, defaultAnswer);
		}

		/**
		 * Asks a yes-or-no question, with a given timeout, where the default answer is automatically <code>Yes</code>.
		 * @param timeout Timeout, in milliseconds, after which the dialog automatically closes
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @return {@link Answer} The response chosen by the user.
		 */
		public static Answer YesOrNo(
			int timeout,
			string msg)
		{
			// Yes is the default, so Enter accepts Yes.
			return YesOrNo(timeout, msg, Answer.Yes);
		}

		/**
		 * Asks a yes-or-no question, with no timeout for the dialog and a default answer of <code>Yes</code>.
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @return {@link Answer} The response chosen by the user.
		 */
		public static Answer YesOrNo(
			string msg)
		{
			// No timeout and Yes as the default.
			return YesOrNo(0, msg, Answer.Yes );
		}


		/// <overloads>Pauses execution to wait for user input</overloads>
		/// <summary>Pauses execution until the user clicks Continue or the timeout expires.</summary>
		/// <param name="timeout">Timeout, in milliseconds, after which the dialog automatically closes.</param>
		/// <param name="msg">The information to be diplayed in the dialog.</param>
		public static void ToContinue(
			int timeout,
			string msg)
		{
			// Logged before the dialog opens, so the pause shows in the log while the dialog is
			// waiting.
			Flex.Logger.Info ("PAUSE:\t"+ msg);
			// The selection index is ignored; the single Continue button only blocks until clicked
			// or timed out.
			SelectionDialog( timeout, msg, SelectionMode.Buttons, 0, "Continue");
			// RESUME is written whether the user clicked or the timeout closed the dialog.
			Flex.Logger.Info ("RESUME");
		}

		/// <summary>
		///  Pauses execution until the user clicks Continue.</summary>
		/// <param name="msg">The information to be diplayed in the dialog.</param>
		public static void ToContinue(string msg)
		{
			// Same as the timed version, with a timeout of 0 so the dialog waits indefinitely.
			Flex.Logger.Info ("PAUSE:\t"+ msg);
			// SelectionDialog is called directly, not through Selection, so the options and answer
			// are not logged.
			SelectionDialog( 0, msg, SelectionMode.Buttons, 0, "Continue");
			// Marks the end of the pause in the log.
			Flex.Logger.Info ("RESUME");
		}


		/**
		 * Asks a question with the response to be typed into a text box, and defaults to the given answer.
		 * @param timeout Timeout, in milliseconds, after which the dialog automatically closes
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @param defaultAnswer The default answer.
		 * @return The response chosen by the user.
		 */
		public static string Value(
			int timeout,
			string msg, //!NoComment
			string defaultAnswer)
		{
			// execute and obtain answer
			string answer = ValueDialog(timeout, msg, defaultAnswer);

			// log the question and the response
			Flex.Logger.Info("ASKVAL:\t" + msg);
			// On a timeout the dialog returns defaultAnswer, which is logged as the answer.
			Flex.Logger.Info("ANSWER:\t" + answer);

			// The caller receives the same value that was logged, defaultAnswer after a timeout.
			return answer;
		}

		/**
		 * Asks a question with the response to be typed into a text box, and defaults to the given answer, with no timeout for the dialog.
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @param defaultAnswer The default answer.
		 * @return The response chosen by the user.
		 */
		public static string Value(
			string msg, //!NoComment
			string defaultAnswer)
		{
			// No timeout; the text box starts with defaultAnswer.
			return Value( 0, msg, defaultAnswer );
		}

		/**
		 * Asks a question with the response to be typed into a text box, with a timeout for the dialog, and no default answer.
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @return The response chosen by the user.
		 */
		public static string Value(
			int timeout,
			string msg)
		{
			// The text box starts empty.
			return Value( timeout, msg, "");
		}

		/**
		 * Asks a question with the response to be typed into a text box, with no timeout for the dialog, and no default answer.
		 * @param msg A text message, i.e., the question to be posed to the user.
		 * @return The response chosen by the user.
		 */
		public static string Value(
			string msg)
		{
			// The text box starts empty and there is no timeout.
			return Value( 0, msg, "");
		}
		#endregion					// Public Methods
		#endregion					// Constructors

		/// <summary>
		/// The dialog title names the first method up the stack that is not Ask's own, so any
		/// overload may be used.
		/// </summary>
		private static uint SelectionDialog(int timeout,
			string msg,
			SelectionMode mode,
			uint defaultAnswer,
			params string[] answers)
		{
			// Get object that represents the calling method
			StackTrace t = new StackTrace();
			// Ask's own frames are skipped, so the first other frame is the method that called Ask.
			int depth = 0;
			while (t.GetFrame(depth).GetMethod().DeclaringType == typeof(Ask)) ++depth;
			StackFrame f = t.GetFrame(depth);
			string testTitle = "User input for test " + f.GetMethod( ).Name;

			// Run dialog
			using (QueryDialog dialog = new QueryDialog(timeout, testTitle, msg, mode, defaultAnswer, answers))
			{
				// ShowDialog blocks the calling thread until an answer or the timeout closes the
				// dialog.
				dialog.ShowDialog();

				// Return index of the selected button; the dialog is disposed after it is read.
				return dialog.Selection;
			}
		}

		/// <summary>
		/// Same frame rule as SelectionDialog: the title names the method that called Ask.
		/// </summary>
		private static string ValueDialog(int timeout, string msg, string defaultAnswer)
		{
			// Get object that represents the calling method
			StackTrace t = new StackTrace();
			// Skips Ask's own frames, as SelectionDialog does.
			int depth = 0;
			while (t.GetFrame(depth).GetMethod().DeclaringType == typeof(Ask)) ++depth;
			StackFrame f = t.GetFrame(depth);
			string testTitle = "User input for test " + f.GetMethod( ).Name;

			// Run dialog
			using (QueryDialog dialog = new QueryDialog(timeout, testTitle, msg, defaultAnswer))
			{
				// Blocks until OK is clicked or the timeout closes the dialog.
				dialog.ShowDialog();

				// Return value of the text control, read before the dialog is disposed.
				return dialog.Value;
			}
		}
	}
}
