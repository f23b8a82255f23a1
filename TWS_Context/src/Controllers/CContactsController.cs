using System.Linq;
using DorsaLix;
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Contacts (CContact documents) looked up for the call model.
    /// </summary>
    public class CContactsController : IContactsController
    {

        //fonctions publiques
        //--------------------------------------------------------
        public void Resolve(ref CContact contact, string number, string guidUser, string guidDomain)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                return;
            }

            // a contact of the domain with this phone number
            var found = CContext.Database.Queryable<CContact>()
                .Where(c => c.DomainGuid == guidDomain && c.Phones != null && c.Phones.Any(p => p.Value == number || p.RawValue == number))
                .FirstOrDefault();
            if (found == null)
            {
                return;
            }

            if (contact == null)
            {
                contact = found;
                return;
            }

            // the caller keeps using its own object: copy the identity into it
            contact.Guid = found.Guid;
            contact.PersonGuid = found.PersonGuid;
            contact.IsUser = found.IsUser;
            contact.Firstname = found.Firstname;
            contact.Lastname = found.Lastname;
            contact.Company = found.Company;
            contact.Picture = found.Picture;
            contact.Phones = found.Phones;
        }

        public CContact[] GetByPerson(string guidUser, string guidPerson)
        {
            // the person's contacts in the user's domain
            var guidDomain = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUser).Select(c => c.DomainGuid).FirstOrDefault();
            return CContext.Database.Queryable<CContact>().Where(c => c.PersonGuid == guidPerson && c.DomainGuid == guidDomain).ToArray();
        }
    }
}
