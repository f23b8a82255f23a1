/*
 * Loads the .NET Remoting configuration file named after an application's type and skips type
 * names already recorded: for an app of type Foo it reads Foo_Remote.Config from the application
 * base directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;

namespace TWS_Context
{
    public class CRemoting
    {

        //donnees privees
        //--------------------------------------------------------
        private static List<String> _initializedRemoting = new List<String>();


        //fonctions publiques
        //--------------------------------------------------------
        public static void Init(object app)
        {

            var appTypeName = app.GetType().Name;

            if (_initializedRemoting.Contains(appTypeName))
            {
                return;
            }

            RemotingConfiguration.Configure(AppDomain.CurrentDomain.BaseDirectory + appTypeName + "_Remote.Config", false);

            // Recorded only after Configure returns, so a failing call is retried on the next
            // Init.
            _initializedRemoting.Add(appTypeName);
        }

    }
}
