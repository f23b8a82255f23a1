using System.Linq;
using DorsaLix;
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Applies a domain's dialing plan (CDialingPlan of the domain): numbers no longer than
    /// InternalLength are internal; the PBX puts ExternalPrefix (the outside line) before an
    /// external number; InternationalPrefix opens an international number, written "+" for callers.
    /// </summary>
    public class CDialingPlanController : IDialingPlanController
    {

        //fonctions publiques
        //--------------------------------------------------------
        public string NormalizeNumberFromPbxToCaller(string guidDomain, string number)
        {
            var plan = this.getPlan(guidDomain);
            if (plan == null || string.IsNullOrWhiteSpace(number))
            {
                return number;
            }

            var n = number.Trim();
            if (n.StartsWith("+") || n.Length <= plan.InternalLength)
            {
                return n;
            }

            // the outside line the PBX dialled
            if (!string.IsNullOrEmpty(plan.ExternalPrefix) && n.StartsWith(plan.ExternalPrefix) && n.Length - plan.ExternalPrefix.Length > plan.InternalLength)
            {
                n = n.Substring(plan.ExternalPrefix.Length);
            }

            // international numbers in the "+" form
            if (!string.IsNullOrEmpty(plan.InternationalPrefix) && n.StartsWith(plan.InternationalPrefix))
            {
                n = "+" + n.Substring(plan.InternationalPrefix.Length);
            }
            return n;
        }

        public bool IsNumberExternal(string guidDomain, string number)
        {
            var plan = this.getPlan(guidDomain);
            if (plan == null || string.IsNullOrWhiteSpace(number))
            {
                return false;
            }
            var n = number.Trim();
            return n.StartsWith("+") || n.Length > plan.InternalLength;
        }


        //fonctions privees
        //--------------------------------------------------------
        private CDialingPlan getPlan(string guidDomain)
        {
            return CContext.Database.Queryable<CDialingPlan>().Where(p => p.DomainGuid == guidDomain).FirstOrDefault();
        }
    }
}
