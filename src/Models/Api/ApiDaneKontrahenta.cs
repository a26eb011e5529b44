/*
 * Copies contractor data (ID, NIP, name and address) into an API object. A null source gives an
 * object whose fields are all null.
 */
using Soneta.Core;
using System.Text.Json.Serialization;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiDaneKontrahenta
    {
        public int? id { get; set; }
        public string nip { get; set; }
        public string nazwa { get; set; }
        public ApiAdres adres { get; set; }

        public ApiDaneKontrahenta() { }

        public ApiDaneKontrahenta(DaneKontrahenta daneKontrahenta)
        {
            if (daneKontrahenta is null)
                return;

            id = daneKontrahenta.ID;
            nip = daneKontrahenta.NIP;
            nazwa = daneKontrahenta.Nazwa;

            // An empty address leaves adres null, rather than an ApiAdres whose fields are all
            // null.
            if (!daneKontrahenta.Adres.IsEmpty())
            {
                adres = new ApiAdres(daneKontrahenta.Adres);
            }

        }

    }
}
