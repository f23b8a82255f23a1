using System;
using System.Linq;
using System.Net.Mail;
using DorsaLix;
using TWS_Interfaces;
using TWS_Logger;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Actions taken for a user. The mail host is named by the parameter "SmtpServer" (port
    /// "SmtpPort", sender "SmtpSender"), read for the user like any parameter.
    /// </summary>
    public class CActionsController : IActionsController
    {

        //fonctions publiques
        //--------------------------------------------------------
        /// <summary>
        /// Mails the user (first e-mail address of the user's contact) that a call was not
        /// answered. Mail errors are thrown to the caller.
        /// </summary>
        public void SendEmailForNoAnswerCall(string guidUser, string guidPerson, string display, string number, DateTime timeStart)
        {
            var user = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).FirstOrDefault();
            var to = user == null || user.Emails == null ? null : user.Emails.Where(e => !string.IsNullOrWhiteSpace(e.Value)).Select(e => e.Value).FirstOrDefault();
            if (to == null)
            {
                CLogger.Warn("No e-mail address for user {0}: no-answer mail not sent", guidUser);
                return;
            }

            var host = CContext.Controllers.Parameters.GetValue<string>("SmtpServer", "", guidUser, null);
            if (string.IsNullOrWhiteSpace(host))
            {
                CLogger.Warn("Parameter SmtpServer not set: no-answer mail not sent");
                return;
            }
            var port = CContext.Controllers.Parameters.GetValue<int>("SmtpPort", 25, guidUser, null);
            var from = CContext.Controllers.Parameters.GetValue<string>("SmtpSender", "tws@" + host, guidUser, null);

            var caller = string.IsNullOrWhiteSpace(display) ? number : display + " (" + number + ")";
            using (var message = new MailMessage(from, to))
            {
                message.Subject = "Unanswered call from " + caller;
                message.Body = "You did not answer the call from " + caller + " on " + timeStart.ToString("yyyy-MM-dd HH:mm:ss") + ".";
                using (var client = new SmtpClient(host, port))
                {
                    client.Send(message);
                }
            }
            CLogger.Info("No-answer mail sent to {0} for {1}", to, number);
        }
    }
}
