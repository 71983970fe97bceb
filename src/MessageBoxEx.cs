/*
 * Shows a standard message box and closes it after a given number of milliseconds. A Windows Forms
 * timer is started just before the blocking MessageBox.Show and ticks inside the box's modal loop.
 * On Windows NT it sends WM_CLOSE to this thread's native dialog with the caption; elsewhere it
 * closes the open form with that caption.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TorbeRel
{
    /// <summary>
    /// A message box that closes by itself once the given time has passed
    /// </summary>
    public static class MessageBoxEx
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, uint milliseconds)
        {
            Timer timer = new Timer();
            // Timer.Interval must be at least 1, so milliseconds has to lie between 1 and
            // int.MaxValue.
            timer.Interval = (int)milliseconds;
            timer.Tick += delegate
            {
                // Stopped first so the tick runs only once, whether or not a box is found.
                timer.Stop();
                // Windows shows the box as a native dialog (class #32770) of this thread's; Mono as a form
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    IntPtr box = IntPtr.Zero;
                    // Each call resumes after the last window found, walking top-level #32770
                    // windows with this caption until one belongs to the current thread or none is
                    // left.
                    do box = FindWindowEx(IntPtr.Zero, box, "#32770", caption);
                    while (box != IntPtr.Zero && GetWindowThreadProcessId(box, IntPtr.Zero) != GetCurrentThreadId());
                    SendMessage(box, 0x0010 /* WM_CLOSE */, IntPtr.Zero, IntPtr.Zero);
                    return;
                }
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
