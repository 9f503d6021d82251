/*
 * Runs a WPF help window whose topic choice is held in HelpIndex, and whose "hide help" state is
 * copied into the shared ShowSearchHelp setting. A window built through CreateWithOwnerHandle
 * keeps a WindowInteropHelper, so a Win32 owner can be set, changed or cleared later. While an
 * owner is set, closing hides the window instead of destroying it, so the same window can be shown
 * again. Once the native handle exists, the title-bar icon is removed through user32 calls. The
 * Help button and the ShowHelp command both open the help file at one of two topics, chosen by an
 * index.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace FTM.Research
{
    /// <summary>
    /// Interaction logic for WebSearchHelpWindow.xaml
    /// </summary>
    public partial class WebSearchHelpWindow : Window
    {
        /// <summary>
        /// Null when the window is built with the public constructor; SetOwnerHandle and
        /// ResetOwnerHandle then do nothing.
        /// </summary>
        private WindowInteropHelper _windowInteropHelper = null;
        /// <summary>
        /// Sets the Win32 owner through the helper and keeps the helper, so the owner can be
        /// changed later and Window_Closing can check it.
        /// </summary>
        public static WebSearchHelpWindow CreateWithOwnerHandle(IntPtr ownerHandle)
        {
            WebSearchHelpWindow window =  new WebSearchHelpWindow();
            window._windowInteropHelper = new WindowInteropHelper(window) { Owner = ownerHandle };
            return window;
        }

        #region FlyCover fix
        const int GWL_EXSTYLE = -20;      // Constant for extending the window style
        const int WS_EX_DLGMODALFRAME = 0x00000001; // Constant for changing the border style
        const int SWP_NOSIZE = 0x0001;     // Constant for not changing the window size
        const int SWP_NOMOVE = 0x0002;     // Constant for not changing the window position
        const int SWP_NOZORDER = 0x0004;     // Constant for not changing the window z-order
        const int SWP_FRAMECHANGED = 0x0020;     // Constant used internally in Windows
        const uint WM_SETICON = 0x0080;  // Constant for settingt the window icon

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        extern static int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        extern static int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        extern static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        extern static IntPtr SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The default is the inverse of ShowSearchHelp, read once when this static field is
        /// initialized, so later changes to that setting don't change the default; every change to
        /// this property writes its inverse back to ShowSearchHelp.
        /// </summary>
        public static readonly DependencyProperty HideSearchHelpProperty = DependencyProperty.Register("HideSearchHelp", typeof(bool), typeof(WebSearchHelpWindow), new PropertyMetadata(!global::FTM.Shared.Settings.Default.ShowSearchHelp, (o, e) => global::FTM.Shared.Settings.Default.ShowSearchHelp = !(bool)e.NewValue));

        /// <summary>
        /// The default of 0 selects the ancestry_help topic.
        /// </summary>
        public static readonly DependencyProperty HelpIndexProperty = DependencyProperty.Register(
            "HelpIndex", typeof (uint), typeof (WebSearchHelpWindow),
            new PropertyMetadata((uint) 0));

        public bool HideSearchHelp
        {
            get { return (bool) GetValue(HideSearchHelpProperty); }
            set { SetValue(HideSearchHelpProperty, value); }
        }

        public uint HelpIndex
        {
            get { return (uint) GetValue(HelpIndexProperty); }
            set { SetValue(HelpIndexProperty, value); }
        }

        public WebSearchHelpWindow()
        {
            InitializeComponent();
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Write-only; the enum's numeric value becomes HelpIndex, so any page whose value is
        /// nonzero leads to the web_clipping topic.
        /// </summary>
        public WebSearchHelpDialog.HelpPageEnum HelpPage
        {
            set { HelpIndex = (uint) value; }
        }

        /// <summary>
        /// The native handle exists only from this point, so the icon cannot be removed any
        /// earlier.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            WebSearchHelpWindow.RemoveIcon(this);
        }

        /// <summary>
        /// Removes the icon from the given window. 
        /// </summary>
        /// <param name="window"></param>
        public static void RemoveIcon(Window window)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            // Change the extended window style to not show a window icon
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);

            // Update the window's non-client area to reflect the changes
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);

            // Respond to the messages to remove the icon
            SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
            // The first message cleared the large icon (wParam 1); this one clears the small icon
            // (wParam 0).
            SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With an owner set, closing is cancelled and the window is hidden; after
            // ResetOwnerHandle the owner is zero, so Close really closes. With no helper, Close
            // also really closes.
            if(_windowInteropHelper != null && _windowInteropHelper.Owner != IntPtr.Zero)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            // HelpIndex 0 opens ancestry_help.htm; any other value, for example 1, opens
            // web_clipping.htm.
            FTM.Shared.HelpUtility.ShowHelp(FTM.Shared.Utils.GetHelpFilePath(), System.Windows.Forms.HelpNavigator.Topic, HelpIndex == 0 ? "z_CS_Help\\ancestry_help.htm" : "z_CS_Help\\web_clipping.htm");
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // Close runs Window_Closing, so a window that still has an owner is only hidden.
            Close();
        }

        private ICommand _showHelp;
        public ICommand ShowHelp
        {
            get
            {
                // Created on first read and cached; the topic comes from the command parameter
                // instead of HelpIndex, with the same rule of 0 versus any other value.
                return _showHelp ?? (_showHelp = new FTM.Shared.RelayCommand<uint>(helpIndex => FTM.Shared.HelpUtility.ShowHelp(FTM.Shared.Utils.GetHelpFilePath(), System.Windows.Forms.HelpNavigator.Topic, helpIndex == 0 ? "z_CS_Help\\ancestry_help.htm" : "z_CS_Help\\web_clipping.htm")));
            }
        }

        public void SetOwnerHandle(IntPtr handle)
        {
            if (_windowInteropHelper != null)
                _windowInteropHelper.Owner = handle;
        }
        public void ResetOwnerHandle()
        {
            if (_windowInteropHelper != null)
                _windowInteropHelper.Owner = IntPtr.Zero;
        }
    }

    #endregion
}
