/*
 * A user control used as a busy indicator, with its look defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Interop;

namespace QLLinhKien
{
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Runs once, before the first instance is created. Because it overrides Timeline metadata,
        /// it caps the default frame rate of every animation in the process, including the screen
        /// slides in MainWindow.
        /// </summary>
        static CircularProgressBar()
        {
            // Override the default desired frame rate of all animations
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 30 }
            );
        }

        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
