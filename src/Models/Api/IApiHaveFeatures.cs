/*
 * Declares a contract for API models that carry an array of feature values.
 */
using Soneta.Business;
using Soneta.Business.Licence;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;

namespace enova365.DalviVio.UI.Models.Api
{
    public interface IApiHaveFeatures
    {
        /// <summary>
        /// Implementers must expose a setter, so callers can replace the whole array.
        /// </summary>
        ApiFeatureValue[] features { get; set; }
    }
}
