/*
 * Shows borderless, non-activating toast windows stacked upward from the bottom of a chosen
 * screen's working area, and fades them away. Open creates and places a window for a new Id above
 * the toasters already on that display and side, or swaps in new content for an Id that is already
 * open. Close is called directly or by a toaster's timer; it fades the window and then closes it.
 * Closing fires onClosing, which restacks the others downward, and then windowClosed, which drops
 * the entry and replays calls queued in the meantime. Caught exceptions go to the Error event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Screen = System.Windows.Forms.Screen;

namespace DradeNix
{
    /// <summary>
    /// Event data for Opened, Updated and Closed; NotificationId is the Id of the notification
    /// concerned.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public string NotificationId { get; set; }
    }
    /// <summary>
    /// Carries an exception caught by CNotificationWindow to the handlers of its Error event.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }

    /// <summary>
    /// Hands the object given to MyDoubleAnimation back to its Completed handlers; Close uses it to
    /// carry the toaster being closed.
    /// </summary>
    internal class MyDoubleAnimationEventArgs : EventArgs
    {
        public object UserState { get; set; }
    }

    /// <summary>
    /// Ties one open notification to its window and owns its optional auto-close timer. The Id is
    /// copied at construction and is the key CNotificationWindow searches its list by.
    /// </summary>
    internal class CNotificationToaster
    {
        private string _notificationId;
        private INotificationToaster _notification;
        private Window _window;

        /// <summary>
        /// Created on the first StartTimer call and reused afterwards, so its Tick handler is
        /// attached only once. It stays null until a timer is started, and while null, ResetTimer
        /// and StopTimer do nothing.
        /// </summary>
        private DispatcherTimer _openTimerDispatcher;

        public string NotificationId { get { return _notificationId; } }
        public INotificationToaster Notification { get { return _notification; } }
        public Window Window { get { return _window; } }

        public CNotificationToaster(INotificationToaster notification, Window window)
        {
            _notificationId = notification.Id;
            _notification = notification;
            _window = window;
        }

        /// <summary>
        /// Stops first so the timer fires only once, then asks CNotificationWindow to fade and
        /// close this notification by Id; if another close is running, that call is queued.
        /// </summary>
        private void _openTimerDispatcher_Tick(object sender, EventArgs e)
        {
            _openTimerDispatcher.Stop();

            CNotificationWindow.Close(_notificationId);
        }

        /// <summary>
        /// time is in seconds: StartTimer(5) closes the notification 5 seconds later unless
        /// ResetTimer or StopTimer intervenes. Calling it again sets the new interval and restarts
        /// the countdown.
        /// </summary>
        public void StartTimer(int time)
        {
            if (_openTimerDispatcher == null)
            {
                _openTimerDispatcher = new DispatcherTimer();
                _openTimerDispatcher.Tick += _openTimerDispatcher_Tick;
            }

            _openTimerDispatcher.Interval = new TimeSpan(0, 0, time);
            _openTimerDispatcher.Start();
        }
        /// <summary>
        /// Stop followed by Start restarts the countdown from the full interval, so an updated
        /// notification stays up for its whole OpeningTime again.
        /// </summary>
        public void ResetTimer()
        {
            if (_openTimerDispatcher != null)
            {
                _openTimerDispatcher.Stop();
                _openTimerDispatcher.Start();
            }
        }
        public void StopTimer()
        {
            if (_openTimerDispatcher != null)
            {
                _openTimerDispatcher.Stop();
            }
        }
    }

    public static class CNotificationWindow
    {
        /// <summary>
        /// Serializes work on _openedToaster. A Monitor lock is re-entrant, so the Closing and
        /// Closed handlers raised by Window.Close inside a locked block take it again on the same
        /// thread without blocking.
        /// </summary>
        private static readonly object locker = new object();


        /// <summary>
        /// Open toasters in the order they were opened; onClosing restacks them in this order, so
        /// the oldest ends up lowest.
        /// </summary>
        private static List<CNotificationToaster> _openedToaster = new List<CNotificationToaster>();

        /// <summary>
        /// Notifications passed to Open while a close is running; windowClosed replays them.
        /// </summary>
        private static Queue<INotificationToaster> pendingNotification = new Queue<INotificationToaster>();
        /// <summary>
        /// Ids passed to Close while another close is running; windowClosed replays them after the
        /// pending opens.
        /// </summary>
        private static Queue<string> pendingClosingNotification = new Queue<string>();

        /// <summary>
        /// True from the moment Close finds a toaster until that window's Closed event, and while
        /// set, Open and Close only queue their arguments. Close also clears it when the Id is not
        /// open.
        /// </summary>
        private static bool isClosingWindow = false;

        /// <summary>
        /// Opened, Updated and Closed pass the notification's window as sender and its Id in the
        /// event data.
        /// </summary>
        public static event EventHandler<NotificationEventArgs> Opened;

        public static event EventHandler<NotificationEventArgs> Updated;

        public static event EventHandler<NotificationEventArgs> Closed;

        /// <summary>
        /// Raised with a null sender for each exception caught here; with no handler attached, the
        /// exception is dropped.
        /// </summary>
        public static event EventHandler<ErrorEventArgs> Error;

        #region methods
        /// <summary>
        /// Does nothing for a null notification or one whose Content is null. An Id that is already
        /// open is treated as an update, not as a second window.
        /// </summary>
        public static void Open(INotificationToaster notification)
        {
            try
            {
                if (isClosingWindow == true)
                {
                    pendingNotification.Enqueue(notification);

                    return;
                }

                lock (locker)
                {
                    if (notification != null)
                    {
                        if (notification.Content != null)
                        {
                            CNotificationToaster currentToaster = _openedToaster.FirstOrDefault(u => u.NotificationId == notification.Id);

                            if (currentToaster == null)
                            {
                                Screen screen = getUseScreen(notification);

                                // The vertical anchor starts at the working area's bottom; the
                                // window's final Top is this value minus Height minus 5.
                                double top = screen.WorkingArea.Bottom;
                                double left = screen.WorkingArea.Right;

                                // The horizontal anchor is the working area's right edge, or for
                                // LEFT its left edge plus Width plus 10. Setting window.Left
                                // subtracts Width and 5, so the window sits 5 units in from that
                                // edge. Example: Width 300 and a left edge of 0 give left 310 and
                                // window.Left 5; a right edge of 1920 gives window.Left 1615.
                                if (notification.ScreenPosition == EScreenPosition.LEFT)
                                {
                                    left = screen.WorkingArea.Left + notification.Width + 10;
                                }

                                double width = notification.Width;
                                double height = notification.Height;

                                // When toasters are already open on this display and side, the
                                // anchor moves to the highest one's Top. Example: with a bottom of
                                // 1040 and heights of 100, the first toaster ends at Top 935 and
                                // the second at 935 - 105 = 830.
                                CNotificationToaster[] openedToasters = getToasters(notification.ScreenDisplay, notification.ScreenPosition);
                                if (openedToasters.Length > 0)
                                {
                                    top = openedToasters.Min(u => u.Window.Top);
                                }

                                Window window = new Window();
                                window.AllowsTransparency = true;
                                window.Title = "Notification " + notification.Id;
                                window.WindowStyle = WindowStyle.None;
                                window.Width = width;
                                window.Height = height;

                                window.Left = left - window.Width - 5;
                                window.Top = top;

                                window.Focusable = false;
                                window.Background = System.Windows.Media.Brushes.Transparent;
                                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                                window.ShowActivated = false;
                                window.ShowInTaskbar = false;

                                window.Closing += onClosing;
                                window.Closed += windowClosed;

                                if (notification.Content != null)
                                {
                                    window.Content = notification.Content;
                                }

                                window.Show();

                                // Slides the window up in steps of 25 from top to its final place,
                                // changing Height by one up and down on alternate steps. The two
                                // lines after the loop then set Height and Top to their exact
                                // final values.
                                for (double i = top; i >= top - height - 5; i -= 25)
                                {
                                    window.Top = i;

                                    if (window.Height <= height)
                                    {
                                        window.Height++;
                                    }
                                    else
                                    {
                                        window.Height--;
                                    }
                                }
                                window.Height = height;

                                window.Top = top - height - 5;
                                window.Topmost = true;

                                currentToaster = new CNotificationToaster(notification, window);
                                // An OpeningTime of zero or less starts no timer, so the
                                // notification stays until Close is called for its Id.
                                if (notification.OpeningTime > 0)
                                {
                                    currentToaster.StartTimer(notification.OpeningTime);
                                }
                                _openedToaster.Add(currentToaster);

                                if (Opened != null)
                                {
                                    NotificationEventArgs e = new NotificationEventArgs() { NotificationId = notification.Id };

                                    Opened(window, e);
                                }
                            }
                            else
                            {
                                // On update the window keeps its place and size; only Content
                                // changes, and the countdown restarts if a timer exists.
                                currentToaster.Window.Content = notification.Content;

                                currentToaster.ResetTimer();


                                if (Updated != null)
                                {
                                    NotificationEventArgs e = new NotificationEventArgs() { NotificationId = notification.Id };

                                    Updated(currentToaster.Window, e);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex);
            }
            finally
            {

            }
        }

        public static void Close(string notificationId)
        {
            try
            {

                // While another close runs, the Id waits in pendingClosingNotification and is
                // replayed after that window's Closed event.
                if (isClosingWindow == true)
                {
                    pendingClosingNotification.Enqueue(notificationId);

                    return;
                }

                lock (locker)
                {
                    // Set before the lookup; if the Id is not open, the else branch clears it
                    // again so that later calls run at once instead of being queued.
                    isClosingWindow = true;

                    CNotificationToaster toaster = _openedToaster.FirstOrDefault(u => u.NotificationId == notificationId);

                    if (toaster != null)
                    {
                        toaster.StopTimer();

                        // The toaster rides along as user state, so doubleAnimationCompleted knows
                        // which window to close.
                        MyDoubleAnimation Animate = new MyDoubleAnimation(1, 0, new TimeSpan(0, 0, 0, 0, 500), toaster);
                        Animate.Completed += doubleAnimationCompleted;
                        // Fades the content's opacity from 1 to 0 over 500 ms.
                        Animate.Start((UIElement)toaster.Window.Content, Window.OpacityProperty);

                        // Closes the window after 300 ms whichever way the fade goes, unless
                        // doubleAnimationCompleted has closed it first: each one closes it, and
                        // raises Closed, only while it is still open.
                        DispatcherTimer timer = new DispatcherTimer
                        { Interval = new TimeSpan(0, 0, 0, 0, 300) };
                        timer.Tick += (sender, e) =>
                        {
                            timer.Stop();

                            lock (locker)
                            {
                                if (!_openedToaster.Contains(toaster))
                                    return;

                                // Window.Close raises Closing, handled by onClosing, and then
                                // Closed, handled by windowClosed.
                                toaster.Window.Close();

                                if (Closed != null)
                                {
                                    NotificationEventArgs args = new NotificationEventArgs() { NotificationId = toaster.NotificationId };

                                    Closed(toaster.Window, args);
                                }
                            }
                        };

                        timer.Start();
                    }
                    else
                    {
                        isClosingWindow = false;
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex);
            }
            finally
            {

            }
        }
        #endregion

        #region function methods
        /// <summary>
        /// Returns the toasters on the given display and side, leaving out the given Id when one is
        /// passed; Open passes none, so every match counts.
        /// </summary>
        private static CNotificationToaster[] getToasters(EScreenDisplay screenDisplay, EScreenPosition screenPosition, string notificationId = null)
        {
            var opens = _openedToaster.Where(u => u.Notification.ScreenDisplay == screenDisplay && u.Notification.ScreenPosition == screenPosition);
            if (!string.IsNullOrWhiteSpace(notificationId))
            {
                opens = opens.Where(u => u.NotificationId != notificationId);
            }

            return opens.ToArray();
        }

        /// <summary>
        /// PRIMARY, or a DISPLAYn beyond the number of connected screens, gives the primary screen;
        /// otherwise DISPLAYn is a 1-based index into Screen.AllScreens. Example: DISPLAY2 with
        /// three screens gives screens[1]; with one screen it gives the primary.
        /// </summary>
        private static Screen getUseScreen(INotificationToaster notification)
        {
            Screen[] screens = Screen.AllScreens;
            Screen useScreen = screens.FirstOrDefault(u => u.Primary);

            if (notification.ScreenDisplay != EScreenDisplay.PRIMARY && screens.Length >= (int)notification.ScreenDisplay)
            {
                useScreen = screens[(int)notification.ScreenDisplay - 1];
            }

            return useScreen;
        }
        #endregion

        #region events
        /// <summary>
        /// Runs when a toaster window starts closing: the other toasters on its display and side
        /// move down so they stack from the working area's bottom again, filling the closing one's
        /// gap.
        /// </summary>
        private static void onClosing(object sender, CancelEventArgs e)
        {
            try
            {
                lock (locker)
                {
                    Window window = (Window)sender;
                    CNotificationToaster currentToaster = _openedToaster.FirstOrDefault(u => u.Window == window);

                    Screen screen = getUseScreen(currentToaster.Notification);
                    double bottom = screen.WorkingArea.Bottom;

                    CNotificationToaster[] toasters = _openedToaster.Where(u => u.Notification.ScreenDisplay == currentToaster.Notification.ScreenDisplay && u.Notification.ScreenPosition == currentToaster.Notification.ScreenPosition && u.NotificationId != currentToaster.NotificationId).ToArray();

                    foreach (CNotificationToaster toaster in toasters)
                    {
                        // Moves each toaster down in steps of 10 with 2 ms pauses until it reaches
                        // its slot, then sets it there exactly; a toaster already at or below its
                        // slot is only set. Each next slot sits above the previous one. Example:
                        // with a bottom of 1040 and heights of 80 and 120, the tops become 955 and
                        // then 955 - 125 = 830.
                        for (double i = toaster.Window.Top; i < bottom - toaster.Window.Height - 5; i += 10)
                        {
                            toaster.Window.Top = i;

                            System.Threading.Thread.Sleep(2);
                        }

                        toaster.Window.Top = bottom - toaster.Window.Height - 5;
                        bottom = toaster.Window.Top;
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex);
            }
            finally
            {

            }
        }

        /// <summary>
        /// The last step of a close: drops the window's entry and then, in finally, releases any
        /// queued calls.
        /// </summary>
        private static void windowClosed(object sender, EventArgs e)
        {
            try
            {
                lock (locker)
                {
                    Window window = (Window)sender;
                    CNotificationToaster currentToaster = _openedToaster.FirstOrDefault(u => u.Window == window);

                    _openedToaster.Remove(currentToaster);
                }
            }
            catch (Exception ex)
            {
                onError(ex);
            }
            finally
            {
                // Pending opens are replayed before pending closes, each one in arrival order. A
                // replayed Close that starts closing a window sets isClosingWindow again; the
                // later closes then stay queued until that window is closed.
                if (isClosingWindow == true)
                {
                    isClosingWindow = false;

                    while (pendingNotification.Count > 0)
                    {
                        Open(pendingNotification.Dequeue());
                    }

                    while (pendingClosingNotification.Count > 0 && isClosingWindow == false)
                    {
                        Close(pendingClosingNotification.Dequeue());
                    }
                }
            }
        }


        /// <summary>
        /// e.UserState is the toaster that Close passed to MyDoubleAnimation.
        /// </summary>
        private static void doubleAnimationCompleted(object sender, MyDoubleAnimationEventArgs e)
        {
            lock (locker)
            {
                CNotificationToaster toaster = (CNotificationToaster)e.UserState;
                if (!_openedToaster.Contains(toaster))
                    return;

                toaster.Window.Close();

                if (Closed != null)
                {
                    NotificationEventArgs args = new NotificationEventArgs() { NotificationId = toaster.NotificationId };

                    Closed(toaster.Window, args);
                }
            }
        }
        #endregion

        #region events
        private static void onError(Exception ex)
        {
            ErrorEventArgs e = new ErrorEventArgs() { Error = ex };

            if (Error != null)
            {
                Error(null, e);
            }
        }
        #endregion
    }

}
