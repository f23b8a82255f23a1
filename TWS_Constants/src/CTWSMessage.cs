/*
 * Plain data holder of four public string fields describing a message.
 */
namespace TWS_Constants
{
    public class CTWSMessage
    {
        public string eventState;
        public string sender;
        public string app;
        public string message;
    }
}
