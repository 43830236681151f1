namespace Compact
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shared helpers of the Compact suite: messages to the user and text fitting.
    /// </summary>
    public class CompactLibrary
    {
        public void msg(string text)
        {
            MessageBox.Show(text);
        }

        public void msg(string text, Exception ex)
        {
            this.msg(text + ex.Message);
        }

        /// <summary>
        /// Fits a text into length characters: a longer text keeps its end behind "...".
        /// </summary>
        public string fncFitString(string text, int length)
        {
            if (text.Length <= length)
                return text;
            return "..." + text.Substring(text.Length - (length - 3));
        }
    }
}
