/*
 * Looks up a country table row by trimming a two-letter code and indexing the country table by
 * code. Null, empty and "PL" codes all return null instead of a row.
 */
using Soneta.Business;
using Soneta.Core;

namespace enova365.DalviVio.UI.Models.Enova
{
    public static class KontrahenciTools
    {
        public static KrajTbl GetEnovaKrajKontrahenta(Session session, string country_code)
        {
            if (!string.IsNullOrEmpty(country_code) && country_code.Trim() != "PL")
            {
                var coreModule = CoreModule.GetInstance(session);
                return coreModule.KrajeTbl.WgKodu2[country_code.Trim()];
            }

            return null;
        }
    }
}
