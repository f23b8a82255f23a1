/*
 * Plain data holder with settable properties for moderator, session and result details; it has no
 * behavior.
 */
namespace TWS_Constants
{
    public class CNetviewerInfos
    {
        public string ModeratorId { get; set; }
        public string ModeratorToken { get; set; }
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public string SessionId { get; set; }
        public string SessionNo { get; set; }
    }
}
