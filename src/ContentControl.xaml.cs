/*
 * A screen whose try-again button is forwarded to its host through the OnTryAgain event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QLLinhKien
{
    /// <summary>
    /// Interaction logic for ContentControl.xaml
    /// </summary>
    public partial class ContentControl : UserControl
    {
        public ContentControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This declaration hides System.EventHandler inside the class.
        /// </summary>
        public delegate void EventHandler(object sender, RoutedEventArgs e);
        public event EventHandler OnTryAgain;

        private void btnTry_Click(object sender, RoutedEventArgs e)
        {
            // Passes the clicked button as sender, not this control.
            OnTryAgain(sender, e);
        }
    }
}
