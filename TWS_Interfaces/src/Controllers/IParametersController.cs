namespace TWS_Interfaces
{
    /// <summary>
    /// Reads the stored parameters.
    /// </summary>
    public interface IParametersController
    {
        #region <values...>
        /// <summary>
        /// Value of the parameter named name, converted to T. The value set for guidUserOrDomain
        /// (a user, then the user's domain) wins over the parameter's stored default; defaultValue
        /// is returned when neither exists. app, when given, restricts the search to the
        /// parameters of that application (short name).
        /// </summary>
        T GetValue<T>(string name, T defaultValue = default(T), string guidUserOrDomain = null, string app = null);
        #endregion
    }
}
