/*
 * Declares a yes/no answer type and a set of selection modes, with no behavior.
 */
using System.Windows.Forms;

namespace Zentevik.FlexUnit.Interactive
{
    public enum Answer
    {
        Yes,
        No
    }

    public enum SelectionMode
    {
        Buttons,
        Radio,
        CheckBox,
        Pulldown,
        Select,
        MultiSelect
    }
}
