/*
 * Defines the product's base exception, with and without an inner exception. It also defines an
 * admin-authentication exception derived from it, so a catch of CTwsException also catches the
 * latter.
 */
using System;

namespace TWS_Constants
{
    public class CAdminAuthenticationException: CTwsException
    {
        public CAdminAuthenticationException(string message) : base(message)
        {

        }
    }

    public class CTwsException : Exception
    {
        public CTwsException(string message)
            : base(message)
        {

        }

        public CTwsException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    
}
