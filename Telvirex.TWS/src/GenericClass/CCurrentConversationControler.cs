/*
 * Gets the current conversation id for the given person GUIDs by passing the array straight to the
 * static database context.
 */
using TWS_Context;

namespace Telvirex.TWS.GenericClass
{
    internal class CCurrentConversationControler
    {
        public static string GetCurrentConversationIdByPersonGuids(string[] personGuids)
        {
            return CContext.Database.GetCurrentConversationIdByPersonGuids(personGuids);
        }
    }
}
