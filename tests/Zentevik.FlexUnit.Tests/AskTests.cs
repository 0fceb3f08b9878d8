/*
 * Exercises the Ask dialogs inside a FlexSession with no default port. A timer stands in for the
 * person at the bench: it finds the open dialog and clicks or types into it. Each test then checks
 * the returned answer, the dialog title and the lines collected by the session's writer. Tests
 * that pass a timeout leave the dialog alone, and it must close by itself and return the given
 * default.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zentevik.FlexUnit.Interactive;

namespace Zentevik.FlexUnit.Tests
{
    /// <summary>
    /// Needs a display; the README's test command runs under Xvfb.
    /// </summary>
    public class AskTests
    {
        /// <summary>
        /// Runs the action once on the first dialog that opens, as the person at the bench would.
        /// </summary>
        private static System.Threading.Timer OnDialog(Action<Form> action)
        {
            // Interlocked.Exchange returns the old value, so only the first tick that finds a form
            // with a handle sees 0 and posts the action; later ticks do nothing.
            int done = 0;
            // The first tick comes after 300 ms and then every 100 ms, until the tests' using
            // blocks dispose the timer once the Ask call has returned.
            return new System.Threading.Timer(state =>
            {
                FormCollection forms = Application.OpenForms;
                // The handle check comes first because BeginInvoke needs a window handle to post
                // to.
                if (forms.Count > 0 && forms[0].IsHandleCreated && Interlocked.Exchange(ref done, 1) == 0)
                {
                    // The timer runs on a thread-pool thread, and BeginInvoke moves the action
                    // onto the dialog's own UI thread, where its controls may be touched.
                    forms[0].BeginInvoke(action, forms[0]);
                }
            }, null, 300, 100);
        }

        private static void Click(Form form, string text)
        {
            // First throws if no button has exactly this text.
            form.Controls.OfType<Button>().First(button => button.Text == text).PerformClick();
        }

        [Fact]
        public void ClickedButtonIsTheAnswer()
        {
            using (FlexSession session = new FlexSession(null))
            {
                string title = null;
                uint answer;
                // The title is read inside the callback, while the dialog is still open.
                using (OnDialog(form => { title = form.Text; Click(form, "green"); }))
                {
                    answer = Ask.Selection("Pick", "red", "green");
                }

                // The answer is the index of the clicked option: green is second after red, so 1.
                Assert.Equal(1u, answer);
                // The dialog title names the test method that is running.
                Assert.Equal("User input for test ClickedButtonIsTheAnswer", title);
                // The log holds the question, one OPTION line with its index for each choice, and
                // then the chosen answer.
                Assert.Equal(new[] { "ASKSEL:\tPick", "OPTION:\t[0] red", "OPTION:\t[1] green", "ANSWER:\t=> [1] green" },
                    session.Log.Flush());
            }
        }

        [Fact]
        public void TypedValueComesBackOnOk()
        {
            using (new FlexSession(null))
            {
                string title = null;
                string answer;
                using (OnDialog(form =>
                {
                    title = form.Text;
                    // Single expects exactly one editable text box and throws if there are more or
                    // none.
                    form.Controls.OfType<TextBox>().Single(box => !box.ReadOnly).Text = "42";
                    Click(form, "OK");
                }))
                {
                    answer = Ask.Value("Type a number");
                }

                Assert.Equal("42", answer);
                Assert.Equal("User input for test TypedValueComesBackOnOk", title);
            }
        }

        [Fact]
        public void DialogThatTimesOutGivesItsDefault()
        {
            using (FlexSession session = new FlexSession(null))
            {
                // Nobody clicks here, so after 400 ms each dialog closes and returns the default
                // given as its last argument.
                Assert.Equal(Answer.No, Ask.YesOrNo(400, "Is it on?", Answer.No));
                Assert.Equal("SN-42", Ask.Value(400, "Serial number?", "SN-42"));
                // A value that timed out is still logged as the answer.
                Assert.Contains("ANSWER:\tSN-42", session.Log.Flush());
            }
        }

        [Fact]
        public void ToContinueLogsPauseAndResume()
        {
            using (FlexSession session = new FlexSession(null))
            {
                // The pause ends by itself after 300 ms, and both the pause and the resume are
                // logged.
                Ask.ToContinue(300, "Plug in the cable");

                Assert.Equal(new[] { "PAUSE:\tPlug in the cable", "RESUME" }, session.Log.Flush());
            }
        }

        [Fact]
        public void OnlyButtonSelectionIsSupported()
        {
            using (new FlexSession(null))
            {
                // Asking for radio buttons throws instead of showing a dialog.
                Assert.Throws<NotSupportedException>(() => Ask.Selection("Pick", Interactive.SelectionMode.Radio, "red", "green"));
            }
        }
    }
}
