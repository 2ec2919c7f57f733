// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window with the caption-button switches the VelviLin windows set.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, ButoaneSchimbate));

        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(
            nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, ButoaneSchimbate));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(
            nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, ButoaneSchimbate));

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        public bool ShowMinButton
        {
            get => (bool)GetValue(ShowMinButtonProperty);
            set => SetValue(ShowMinButtonProperty, value);
        }

        public bool ShowMaxRestoreButton
        {
            get => (bool)GetValue(ShowMaxRestoreButtonProperty);
            set => SetValue(ShowMaxRestoreButtonProperty, value);
        }

        public MetroWindow()
        {
            SourceInitialized += (s, e) => AplicaButoane();
        }

        private static void ButoaneSchimbate(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((MetroWindow)d).AplicaButoane();

        // The standard caption keeps its buttons; a switch set to false clears the matching window style bit.
        private void AplicaButoane()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            int stil = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing WS_SYSMENU takes away the system menu and every caption button, so
            // ShowCloseButton false here also hides minimise and maximise, unlike MahApps, which
            // hides only the close button; a switch set back to true adds no style bit back.
            if (!ShowCloseButton) stil &= ~WS_SYSMENU;
            if (!ShowMinButton) stil &= ~WS_MINIMIZEBOX;
            if (!ShowMaxRestoreButton) stil &= ~WS_MAXIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, stil);
        }

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_MAXIMIZEBOX = 0x00010000;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
