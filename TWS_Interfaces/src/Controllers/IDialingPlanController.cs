namespace TWS_Interfaces
{
    /// <summary>
    /// Applies the dialing plan of a domain to phone numbers.
    /// </summary>
    public interface IDialingPlanController
    {
        #region <numbers...>
        /// <summary>
        /// Turns a number as the PBX gives it into the number a caller can dial back.
        /// </summary>
        string NormalizeNumberFromPbxToCaller(string guidDomain, string number);

        /// <summary>
        /// True when the number leaves the domain (longer than its internal numbers).
        /// </summary>
        bool IsNumberExternal(string guidDomain, string number);
        #endregion
    }
}
