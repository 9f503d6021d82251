// Stand-in for the host's message-box service (FTM.UI.Common.Services) and custom message boxes (FTM.UI.CustomMessageBoxes):
// a message with a header, an icon and the caller's buttons; the answer is the index of the pressed button.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FTM.Shared.Services;

namespace FTM.UI.Common.Services
{
    public interface IFTMMessageBoxService
    {
        /// <summary>Asks whether to back up the tree first; true when the user wants the backup.</summary>
        bool ShowBackupWarningDialog();

        /// <summary>Asks, before a merge, whether to back up the tree first; true when the user wants the backup.</summary>
        bool ShowBackupBeforeMergeWarningDialog();

        /// <summary>Shows the message and returns the index of the pressed button in buttons (-1 when closed without one).</summary>
        int Show(string title, string header, string message, MessageBoxService.Image image, IList<MessageBoxService.ButtonInfo> buttons,
            MessageBoxService.ButtonInfo defaultButton, bool boldHeader, FTM.UI.CustomMessageBoxes.DoNotShowAgainViewModel doNotShowAgain);
    }

    /// <summary>The message-box service: a small modal form with the header, message and one button per ButtonInfo.</summary>
    public class FTMMessageBoxService : IFTMMessageBoxService
    {
        public bool ShowBackupWarningDialog() =>
            MessageBox.Show("Do you want to back up your tree before continuing?", "Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        public bool ShowBackupBeforeMergeWarningDialog() =>
            MessageBox.Show("Merging changes your tree. Do you want to back up your tree before merging?", "Backup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        public int Show(string title, string header, string message, MessageBoxService.Image image, IList<MessageBoxService.ButtonInfo> buttons,
            MessageBoxService.ButtonInfo defaultButton, bool boldHeader, FTM.UI.CustomMessageBoxes.DoNotShowAgainViewModel doNotShowAgain)
        {
            buttons = buttons ?? new List<MessageBoxService.ButtonInfo>();
            int pressed = -1;
            using (var form = new Form { Text = title ?? "", StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(420, 160) })
            {
                var headerLabel = new Label { Text = header ?? "", Dock = DockStyle.Top, Height = 28 };
                if (boldHeader) headerLabel.Font = new Font(headerLabel.Font, FontStyle.Bold);
                var messageLabel = new Label { Text = message ?? "", Dock = DockStyle.Fill };
                var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var check = new CheckBox { Text = "Do not show this again", Dock = DockStyle.Bottom, Visible = doNotShowAgain != null };
                for (int i = buttons.Count - 1; i >= 0; i--)
                {
                    int index = i;
                    var info = buttons[i];
                    var button = new Button { Text = info.Text, AutoSize = true };
                    button.Click += (s, e) =>
                    {
                        info.OnClick?.Invoke();
                        if (!info.IsClosing) return;
                        pressed = index;
                        form.Close();
                    };
                    buttonPanel.Controls.Add(button);
                    if (info == defaultButton) form.AcceptButton = button;
                }
                form.Controls.Add(messageLabel);
                form.Controls.Add(headerLabel);
                form.Controls.Add(check);
                form.Controls.Add(buttonPanel);
                form.ShowDialog();
                if (doNotShowAgain != null) doNotShowAgain.IsDoNotShowAgain = check.Checked;
            }
            return pressed;
        }
    }
}

namespace FTM.UI.CustomMessageBoxes
{
    using FTM.UI.Common.Services;

    /// <summary>Holds the "do not show again" choice of a message box.</summary>
    public class DoNotShowAgainViewModel
    {
        public bool IsDoNotShowAgain { get; set; }
    }

    /// <summary>A prepared message box; ShowDialog shows it through the message-box service and returns the pressed button's index.</summary>
    public class CustomMessageBox
    {
        readonly IFTMMessageBoxService _service;
        public string Title { get; set; }
        public string Header { get; set; }
        public string Message { get; set; }
        public MessageBoxService.Image Image { get; set; }
        public List<MessageBoxService.ButtonInfo> Buttons { get; set; }
        public MessageBoxService.ButtonInfo DefaultButton { get; set; }
        public bool BoldHeader { get; set; }
        public DoNotShowAgainViewModel DoNotShowAgain { get; set; }

        public CustomMessageBox(IFTMMessageBoxService service) { _service = service ?? new FTMMessageBoxService(); }

        public int ShowDialog() => _service.Show(Title, Header, Message, Image, Buttons, DefaultButton, BoldHeader, DoNotShowAgain);
    }

    public static class AncestryCustomMessageBoxHelper
    {
        /// <summary>Tells the user that the action needs an internet connection.</summary>
        public static int ShowNoNetworkAlert(IFTMMessageBoxService service) =>
            CustomMessageBoxHelper.CreateStandardDialog(service, "", "No internet connection",
                "This feature needs an internet connection. Check your connection and try again.", MessageBoxService.Image.Warning,
                new List<MessageBoxService.ButtonInfo> { new MessageBoxService.ButtonInfo("OK", true, null) }).ShowDialog();
    }

    public static class CustomMessageBoxHelper
    {
        public static CustomMessageBox CreateStandardDialog(IFTMMessageBoxService service, string title, string header, string message,
            MessageBoxService.Image image, List<MessageBoxService.ButtonInfo> buttons, MessageBoxService.ButtonInfo defaultResult = null) =>
            new CustomMessageBox(service) { Title = title, Header = header, Message = message, Image = image, Buttons = buttons, DefaultButton = defaultResult };

        public static CustomMessageBox CreateMessageBoxBoldHeader(IFTMMessageBoxService service, string title, string header, string message,
            MessageBoxService.Image image, List<MessageBoxService.ButtonInfo> buttons, MessageBoxService.ButtonInfo defaultButton,
            DoNotShowAgainViewModel doNotShowAgain = null) =>
            new CustomMessageBox(service) { Title = title, Header = header, Message = message, Image = image, Buttons = buttons, DefaultButton = defaultButton,
                BoldHeader = true, DoNotShowAgain = doNotShowAgain };
    }
}
