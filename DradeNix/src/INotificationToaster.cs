/*
 * Describes what CNotificationWindow needs from a notification: an Id that keys its open window, a
 * size, the element to show, an auto-close time in seconds, and the screen and side to show it on.
 */
using System.Windows;

namespace DradeNix
{
    /// <summary>
    /// The values are read as numbers: PRIMARY is 0 and DISPLAYn is n, which getUseScreen uses as a
    /// 1-based index into the screens.
    /// </summary>
    public enum EScreenDisplay
    {
        PRIMARY,
        DISPLAY1,
        DISPLAY2,
        DISPLAY3,
        DISPLAY4,
        DISPLAY5,
        DISPLAY6,
        DISPLAY7,
        DISPLAY8,
        DISPLAY9
    }

    public enum EScreenPosition
    {
        LEFT,
        RIGHT,
    }

    public enum ENotificationType
    {
        MAIL,
        CALLLOG,
        SMS,
        NOTE,
        ALERTER,
        CONFERENCE,
        REQUESTCONTROL,
        CONNECTION,
        DISCONNECTION,
        CHAT
    }

    public interface INotificationToaster
    {
        string Id { get; }

        double Width { get; }
        double Height { get; }

        FrameworkElement Content { get; }

        ENotificationType NotificationType { get; }
        /// <summary>
        /// Seconds until the window closes itself; zero or less keeps it open.
        /// </summary>
        int OpeningTime { get; }

        EScreenDisplay ScreenDisplay { get; }
        EScreenPosition ScreenPosition { get; }
    }
}
