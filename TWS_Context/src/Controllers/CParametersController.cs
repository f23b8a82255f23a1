using System;
using System.Globalization;
using System.Linq;
using DorsaLix;
using TWS_Interfaces;
using TWS_Logger;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Parameters: CParameter documents (Name, Value, OwnerGuid, AppShortName). A value owned by
    /// the user wins over one owned by the user's domain, which wins over the global one (no
    /// owner); defaultValue is returned when none is stored or the stored text does not convert.
    /// </summary>
    public class CParametersController : IParametersController
    {

        //fonctions publiques
        //--------------------------------------------------------
        public T GetValue<T>(string name, T defaultValue = default(T), string guidUserOrDomain = null, string app = null)
        {
            try
            {
                var parameters = CContext.Database.Queryable<CParameter>().Where(p => p.Name == name).ToList();
                if (!string.IsNullOrEmpty(app))
                {
                    parameters = parameters.Where(p => p.AppShortName == app).ToList();
                }
                if (parameters.Count == 0)
                {
                    return defaultValue;
                }

                CParameter parameter = null;
                if (!string.IsNullOrEmpty(guidUserOrDomain))
                {
                    parameter = parameters.FirstOrDefault(p => p.OwnerGuid == guidUserOrDomain);
                    if (parameter == null)
                    {
                        // a user: the value of the user's domain
                        var guidDomain = CContext.Database.Queryable<CContact>().Where(c => c.Guid == guidUserOrDomain).Select(c => c.DomainGuid).FirstOrDefault();
                        if (!string.IsNullOrEmpty(guidDomain))
                        {
                            parameter = parameters.FirstOrDefault(p => p.OwnerGuid == guidDomain);
                        }
                    }
                }
                if (parameter == null)
                {
                    parameter = parameters.FirstOrDefault(p => string.IsNullOrEmpty(p.OwnerGuid));
                }
                if (parameter == null || parameter.Value == null)
                {
                    return defaultValue;
                }

                return (T)Convert.ChangeType(parameter.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
                return defaultValue;
            }
        }
    }
}
