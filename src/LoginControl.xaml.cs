/*
 * The login screen. Its login click is forwarded through OnLogin. Its cancel button closes the
 * host window, and dragging its grid moves that window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QLLinhKien
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();
        }

        public delegate void EventHandler(object sender, RoutedEventArgs e);
        public event EventHandler OnLogin;
        
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Passes this control as sender, unlike ContentControl, which forwards the button.
            OnLogin(this, e);
        }

        #region MouseEvents

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes whichever window contains this control, not only the control itself.
            Window.GetWindow(this).Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Called from a left-button-down handler, which meets DragMove's need for the button
            // to be pressed.
            Window.GetWindow(this).DragMove();
        }
        #endregion
    }
}
