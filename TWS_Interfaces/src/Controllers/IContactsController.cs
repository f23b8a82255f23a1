using DorsaLix;

namespace TWS_Interfaces
{
    /// <summary>
    /// Finds contacts for the call model.
    /// </summary>
    public interface IContactsController
    {
        #region <resolution...>
        /// <summary>
        /// Identifies the party that has the given number, as seen by the user in the domain. When
        /// a contact is found its identity is copied into contact (a null contact is replaced by
        /// the found one); otherwise contact is left as it is, so its PersonGuid stays null.
        /// </summary>
        void Resolve(ref CContact contact, string number, string guidUser, string guidDomain);

        /// <summary>
        /// The contacts of a person that the user can see.
        /// </summary>
        CContact[] GetByPerson(string guidUser, string guidPerson);
        #endregion
    }
}
