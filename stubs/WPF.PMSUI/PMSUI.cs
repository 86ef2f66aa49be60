// Stand-in for the vendor WPF controls WPF.PMSUI.WaitControl.LoadingPage and WPF.PMSUI.views.BZMessageBoxEx:
// no window is shown; the wait page only tracks its state and the message box writes its text to stderr.
using System;
using System.Windows;

namespace WPF.PMSUI.WaitControl
{
    public class LoadingPage
    {
        public LoadingPage(Window owner, bool canCancel)
        {
        }

        public double Progress { get; private set; }

        public string Message { get; private set; }

        public void SetProgress(double value, string text)
        {
            Progress = value;
            if (!string.IsNullOrEmpty(text))
                Message = text;
        }

        /// <summary>Modal in the original; here it returns at once (the callers then wait for their task).</summary>
        public void ShowDialog(string text)
        {
            Message = text;
        }

        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
        }
    }
}

namespace WPF.PMSUI.views
{
    public static class BZMessageBoxEx
    {
        public static void Error(string message, Window owner = null)
        {
            Console.Error.WriteLine("[error] " + message);
        }

        public static void Info(string message, Window owner = null)
        {
            Console.Error.WriteLine("[info] " + message);
        }
    }
}
