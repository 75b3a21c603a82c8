using System;
using System.Windows.Forms;

namespace PostHelper
{
    /// <summary>
    /// Log levels of the messages the program writes.
    /// </summary>
    public enum Level
    {
        Info,
        Warning,
        Error,
        Critical
    }

    /// <summary>
    /// Writes log lines into a list box, from the UI thread or from a worker thread.
    /// </summary>
    public class ListBoxLog
    {
        readonly ListBox _box;

        public ListBoxLog(ListBox box)
        {
            _box = box;
        }

        public void Log(Level lev, string msg)
        {
            string line = String.Format("{0:HH:mm:ss} [{1}] {2}", DateTime.Now, lev, msg);
            if (_box.InvokeRequired)
                _box.BeginInvoke(new Action(() => Add(line)));
            else
                Add(line);
        }

        void Add(string line)
        {
            _box.Items.Add(line);
            _box.TopIndex = _box.Items.Count - 1;
        }
    }
}
