using System.Runtime.Serialization;

namespace DorsaLix
{
    /// <summary>
    /// Outcome of an operation: Ok as long as no ErrorMessage was set.
    /// </summary>
    [DataContract]
    public class CResult
    {
        #region Properties

        [DataMember]
        public string ErrorMessage { get; set; }

        public bool Ok
        {
            get { return string.IsNullOrEmpty(this.ErrorMessage); }
        }

        #endregion
    }

    /// <summary>
    /// Outcome of an operation that gives a value.
    /// </summary>
    [DataContract]
    public class CResult<T> : CResult
    {
        #region Properties

        [DataMember]
        public T Result { get; set; }

        #endregion
    }
}
