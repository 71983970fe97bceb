using System.Windows.Forms;

namespace TorbeRel
{
    /// <summary>
    /// A message box that closes by itself once the given time has passed
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, uint milliseconds)
        {
            Timer timer = new Timer();
            timer.Interval = (int)milliseconds;
            timer.Tick += delegate
            {
                timer.Stop();
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Text == caption)
                    {
                        form.Close();
                        break;
                    }
                }
            };
            timer.Start();
            DialogResult result = MessageBox.Show(text, caption, buttons, icon);
            timer.Dispose();
            return result;
        }
    }
}
