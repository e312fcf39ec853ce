using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// Lets callers open a modal dialog without needing a concrete Form type.
    /// </summary>
    public interface IShowDialog
    {
        /// <summary>
        /// Runs a modal dialog box.
        /// </summary>
        /// <returns>A value of type System.Windows.Forms.DialogResult.</returns>
        DialogResult ShowDialog();
    }
}
