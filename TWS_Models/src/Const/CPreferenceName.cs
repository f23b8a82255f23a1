/*
 * Holds string constants naming preference settings, each value matching its constant's name, so
 * callers share one spelling instead of repeating literals.
 */
namespace TWS_Models.Const
{
    public class CPreferenceName
    {
        #region Public Constants
        public const string IsTWSPresence = "IsTWSPresence";
        public const string IsCalendarPresence = "IsCalendarPresence";
        public const string IsTelephonyPresence = "IsTelephonyPresence";
        public const string IsOverrideRule = "IsOverrideRule";
        public const string ByPassForwardCode = "ByPassForwardCode";
        public const string AuthorizeContactFavorite = "AuthorizeContactFavorite";
        #endregion
    }
}
