using System;

namespace TWS_Interfaces
{
    /// <summary>
    /// Actions the server takes on behalf of a user.
    /// </summary>
    public interface IActionsController
    {
        #region <emails...>
        /// <summary>
        /// Tells the user by e-mail that a call from display / number, started at timeStart, was
        /// not answered.
        /// </summary>
        void SendEmailForNoAnswerCall(string guidUser, string guidPerson, string display, string number, DateTime timeStart);
        #endregion
    }
}
