/*
 * StartProcessing stores the titles, labels and totals, resets MainProgress and starts a new
 * BackgroundWorker that runs the helper's main work on a pool thread. When the worker finishes,
 * BackgroundWorker_Completed is raised. The work reports its progress through
 * UpdateMainProgressBar, which only stores the values, so views must read the properties
 * themselves.
 */
using System;
using System.ComponentModel;

namespace GARVAREN.Common.BackgroundMethods
{
    /// <summary>
    /// Runs the helper's work on a BackgroundWorker and keeps the progress values it reports. It is
    /// no window: the tools show their own busy view while it runs.
    /// </summary>
    public class BackgroundProcessing
    {
        private readonly IBackgroundWorkerHelper helper;

        public string Title { get; private set; }
        public string Label { get; private set; }
        public string Message { get; private set; }
        public int TotalMain { get; private set; }
        public string LabelMain { get; private set; }
        public int TotalSecondary { get; private set; }
        public string LabelSecondary { get; private set; }
        public int MainProgress { get; private set; }

        /// <summary>
        /// Raised when the work has ended.
        /// </summary>
        public event EventHandler BackgroundWorker_Completed;

        public BackgroundProcessing(IBackgroundWorkerHelper helper)
        {
            this.helper = helper;
        }

        public void StartProcessing(string title, string label, string msg, int totalMain, string labelMain, int totalSecondary, string labelSecondary)
        {
            Title = title;
            Label = label;
            Message = msg;
            TotalMain = totalMain;
            LabelMain = labelMain;
            TotalSecondary = totalSecondary;
            LabelSecondary = labelSecondary;
            MainProgress = 0;

            // A new worker is made on each call. A second call while one is running starts another
            // that writes to the same properties.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => helper.BackgroundWorker_MainWork_BackgroundThread();
            // The event is raised whether the work ended normally or threw, and the error is not
            // passed on. When started on a WPF UI thread, it arrives on that thread.
            worker.RunWorkerCompleted += (sender, e) => BackgroundWorker_Completed?.Invoke(this, EventArgs.Empty);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Raises no event; readers see the new value only when they next read MainProgress.
        /// </summary>
        public void UpdateMainProgressBar(int value)
        {
            MainProgress = value;
        }

        public void UpdateMainProgressBar(int value, string labelMain)
        {
            MainProgress = value;
            LabelMain = labelMain;
        }
    }
}
