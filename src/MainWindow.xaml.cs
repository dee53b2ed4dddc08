/*
 * Hosts the login and content screens in one borderless window and swaps them with a horizontal
 * slide. A login click shows a progress indicator, waits five seconds on a worker thread, then
 * goes back to the UI thread to remove the indicator and slide to the content screen. Try again
 * slides back the other way. ScreenSwitchStoryboard is the state shared between slides: it is set
 * when a slide starts, cleared when it completes, and stopped if another slide begins first. The
 * remaining handlers give the custom title bar its dragging, close and minimize behavior,
 * including hover glow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;

using System.Resources;
namespace QLLinhKien
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Both child controls raise their events without a null check, so these subscriptions
            // must stay in place.
            loginControl1.OnLogin += new LoginControl.EventHandler(Login_Click);
            contentControl1.OnTryAgain += new ContentControl.EventHandler(TryAgain_Click);
        }

        #region MouseEvents
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            CircularProgressBar cb = new CircularProgressBar();
            cb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            cb.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            // The 90-unit bottom margin lifts the indicator above the bottom edge of MainGrid.
            cb.Margin = new Thickness(0, 0, 0, 90);
            MainGrid.Children.Add(cb);

            ThreadStart t1FunctionRef = delegate{
                        AutoResetEvent autoEvent = new AutoResetEvent(false);
                        // Nothing ever signals this event, so WaitOne always times out, and it
                        // acts as a 5000 ms pause that keeps the UI thread free.
                        autoEvent.WaitOne(5000);
                        ThreadStart switchContent = delegate
                                                    {
                                                        MainGrid.Children.Remove(cb);
                                                        SwitchScreens(loginControl1, contentControl1, false);
                                                    };
                        // The grid and the child screens belong to the UI thread, so the removal
                        // and the slide must run through the Dispatcher.
                        Dispatcher.Invoke(switchContent);

            };
            Thread t1 = new Thread(t1FunctionRef);
            t1.Start();
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            SwitchScreens(contentControl1, loginControl1, true);
        }

        private Storyboard ScreenSwitchStoryboard;

        /// <summary>
        /// When toLeft is true, next enters from the left and current leaves to the right; false is
        /// the mirror image. Login uses false and try again uses true.
        /// </summary>
        private void SwitchScreens(FrameworkElement current, FrameworkElement next, bool toLeft)
        {
            // Halts a slide that is still running before starting a new one.
            if (ScreenSwitchStoryboard != null)
            {
                ScreenSwitchStoryboard.Stop(this);
            }

            var centerPage = new Thickness(0, 0, 0, 0);
            // The offsets are one window width. For example, with Width 800, toLeftPage is
            // (-800,0,800,0), which shifts the element fully off the left edge while keeping its
            // size.
            var toLeftPage = new Thickness(-Width, 0, Width, 0);
            var toRightPage = new Thickness(Width, 0, -Width, 0);

            var zeroTime = TimeSpan.FromSeconds(0);
            var fullTime = TimeSpan.FromSeconds(0.5);

            var zeroKeyTime = KeyTime.FromTimeSpan(zeroTime);
            var fullKeyTime = KeyTime.FromTimeSpan(fullTime);

            //set the new screen position
            next.Margin = toLeft ? toLeftPage : toRightPage;
            // next must be visible before its animation starts, because the Completed handler of
            // an earlier slide may have collapsed it.
            next.Visibility = Visibility.Visible;

            var marginAnimation = new Storyboard();

            //movement for sliding the current screen towards (out of the window
            var currentMovement = new ThicknessAnimationUsingKeyFrames()
            {
                BeginTime = zeroTime
            };

            // Targets are resolved by Name when the storyboard begins on this window, so both
            // elements need a Name in the window's name scope.
            Storyboard.SetTargetName(currentMovement, current.Name);
            Storyboard.SetTargetProperty(currentMovement, new PropertyPath("(FrameworkElement.Margin)"));
            currentMovement.KeyFrames.Add(new SplineThicknessKeyFrame(centerPage, zeroKeyTime));
            // Both key frames start at zero time and last 0.5 s, so the two screens move in step.
            currentMovement.KeyFrames.Add(new SplineThicknessKeyFrame(toLeft ? toRightPage : toLeftPage, fullKeyTime));

            //movement for pushing the new screen in the window
            var nextMovement = new ThicknessAnimationUsingKeyFrames()
            {
                BeginTime = zeroTime
            };
            Storyboard.SetTargetName(nextMovement, next.Name);
            Storyboard.SetTargetProperty(nextMovement, new PropertyPath("(FrameworkElement.Margin)"));
            nextMovement.KeyFrames.Add(new SplineThicknessKeyFrame(toLeft ? toLeftPage : toRightPage, zeroKeyTime));
            nextMovement.KeyFrames.Add(new SplineThicknessKeyFrame(centerPage, fullKeyTime));

            marginAnimation.Children.Add(currentMovement);
            marginAnimation.Children.Add(nextMovement);

            // Collapsing current only after the slide ends keeps it visible while it moves out.
            marginAnimation.Completed += delegate
            {
                current.Visibility = Visibility.Collapsed;
                ScreenSwitchStoryboard = null;
            };

            ScreenSwitchStoryboard = marginAnimation;
            this.BeginStoryboard(marginAnimation);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void closeRect_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cast assumes the XAML gives closeRect an OuterGlowBitmapEffect. The glow size is
            // 5 on hover and 0 on leave.
            OuterGlowBitmapEffect ogEffect = (OuterGlowBitmapEffect)closeRect.BitmapEffect;
            ogEffect.GlowSize = 5;
        }
        private void closeRect_MouseLeave(object sender, MouseEventArgs e)
        {
            OuterGlowBitmapEffect ogEffect = (OuterGlowBitmapEffect)closeRect.BitmapEffect;
            ogEffect.GlowSize = 0;
            closeRect.Opacity = 0.7;
        }
        private void closeRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            closeRect.Opacity = 1;
        }
        /// <summary>
        /// Opacity is 1 only if the press began on this rectangle and the pointer has not left
        /// since, because MouseLeave resets it to 0.7. Releasing after dragging away therefore does
        /// not close the window.
        /// </summary>
        private void closeRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (closeRect.Opacity == 1)
                this.Close();
        }

        private void min_MouseEnter(object sender, MouseEventArgs e)
        {
            OuterGlowBitmapEffect ogEffect = (OuterGlowBitmapEffect)minRect.BitmapEffect;
            ogEffect.GlowSize = 5;
        }

        /// <summary>
        /// Unlike close, minimize does not check opacity, so any release over the rectangle
        /// minimizes the window.
        /// </summary>
        private void min_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void min_MouseLeave(object sender, MouseEventArgs e)
        {
            OuterGlowBitmapEffect ogEffect = (OuterGlowBitmapEffect)minRect.BitmapEffect;
            ogEffect.GlowSize = 0;
            minRect.Opacity = 0.7;
        }

        private void min_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            minRect.Opacity = 1;
        }
        #endregion
    }
}
