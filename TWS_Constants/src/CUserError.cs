/*
 * Holds a shared error text for an unknown user.
 */
namespace TWS_Constants
{
    public class CUserError
    {
        public const string userUnknown = "unknown user";
    }
}
