using System;
using System.Windows;
using System.Windows.Threading;

namespace SOLVOVIO.View
{
    /// <summary>
    /// A modeless window that shows the progress of work running on the UI thread. Each change
    /// lets the window repaint before the work goes on.
    /// </summary>
    public partial class ProgressView : Window, IProgressReporter
    {
        private bool _closed;

        public ProgressView()
        {
            InitializeComponent();
            Closed += (sender, e) => _closed = true;
        }

        public string ProgressText
        {
            set
            {
                progressText.Text = value;
                Repaint();
            }
        }

        public double Min
        {
            set { progressBar.Minimum = value; }
        }

        public double Max
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        public double Progress
        {
            get { return progressBar.Value; }
            set
            {
                progressBar.Value = value;
                Repaint();
            }
        }

        /// <summary>
        /// Callers may close the window themselves before it is disposed.
        /// </summary>
        public void Dispose()
        {
            if (!_closed)
                Close();
        }

        private void Repaint()
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }
    }
}
