/*
 * Defines the two kinds an alerter can be.
 */
namespace SOLRIREN.Alerter
{
    public enum EAlerterType
    {
        /// <summary>
        /// Value 0, so an unset EAlerterType is CONTACT.
        /// </summary>
        CONTACT,
        CALLQUEUE
    }
}
