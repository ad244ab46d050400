using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lannetra.Components.Elster.Transmission.Dialog.View
{
    /// <summary>
    /// Shows the progress and the results of a transmission run. It can only be closed through
    /// its button, which is enabled when the run is over.
    /// </summary>
    public class TransmissionDialog : Form
    {
        private readonly Label _statusLabel;
        private readonly ProgressBar _progressBar;
        private readonly ListBox _resultListBox;
        private readonly Button _closeButton;

        public TransmissionDialog()
        {
            Text = "ELSTER-Übertragung";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 260);

            Controls.Add(_statusLabel = new Label { Name = "statusLabel", Location = new Point(12, 12), Size = new Size(496, 20) });
            Controls.Add(_progressBar = new ProgressBar { Name = "progressBar", Location = new Point(12, 38), Size = new Size(496, 20) });
            Controls.Add(_resultListBox = new ListBox { Name = "resultListBox", Location = new Point(12, 68), Size = new Size(496, 145), HorizontalScrollbar = true });
            Controls.Add(_closeButton = new Button { Name = "closeButton", Text = "Schließen", Location = new Point(428, 224), Size = new Size(80, 25), Enabled = false });
            _closeButton.Click += (s, e) => Close();
        }

        public void SetNumberOfTransmissions(int numberOfTransmissions)
        {
            _progressBar.Maximum = Math.Max(numberOfTransmissions, 1);
        }

        public void ShowStatus(string status)
        {
            _statusLabel.Text = status;
        }

        public void AddLine(string line)
        {
            foreach (var part in line.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                _resultListBox.Items.Add(part);
            }
        }

        public void StepProgress()
        {
            if (_progressBar.Value < _progressBar.Maximum)
            {
                _progressBar.Value++;
            }
        }

        public void SetFinished(string status)
        {
            ShowStatus(status);
            _closeButton.Enabled = true;
        }
    }
}
