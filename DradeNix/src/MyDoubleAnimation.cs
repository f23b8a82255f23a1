/*
 * Wraps a WPF DoubleAnimation so that its Completed event carries an object chosen by the caller;
 * Close uses this to pass along the toaster whose window should close after the fade.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace DradeNix
{
    internal class MyDoubleAnimation
    {
        private DoubleAnimation _doubleAnimation;
        private object _userState;

        public event EventHandler<MyDoubleAnimationEventArgs> Completed;

        public MyDoubleAnimation(double fromValue, double toValue, TimeSpan duration, object userState = null)
        {
            _doubleAnimation = new DoubleAnimation(fromValue, toValue, duration);
            _doubleAnimation.Completed += da_Completed;

            _userState = userState;
        }

        private void da_Completed(object sender, EventArgs e)
        {
            if (Completed != null)
            {
                MyDoubleAnimationEventArgs ev = new MyDoubleAnimationEventArgs() { UserState = _userState };
                Completed(sender, ev);
            }
        }

        /// <summary>
        /// BeginAnimation on a property replaces any animation already running on that property.
        /// </summary>
        public void Start(UIElement control, DependencyProperty property)
        {
            control.BeginAnimation(property, _doubleAnimation);
        }
    }
}
