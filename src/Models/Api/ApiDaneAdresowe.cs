/*
 * Converts header address data into an object holding the name, the NIP and two formatted address
 * lines. Null inputs leave the affected fields null instead of throwing.
 */
using Soneta.Core;
using Soneta.Handel.Naglowek.DaneNaglowka;
using System.Text.Json.Serialization;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiDaneAdresowe
    {
        public string nazwa { get; set; }
        public ApiDaneAdresoweAdres adres { get; set; }
        public string nip { get; set; }

        public ApiDaneAdresowe() { }

        public ApiDaneAdresowe(DaneAdresowe daneAdresowe)
        {
            if (daneAdresowe is null)
                return;

            nazwa = daneAdresowe.Nazwa;
            // Once daneAdresowe is non-null, the nested address object is always created, even
            // when both of its lines end up null.
            adres = new ApiDaneAdresoweAdres(daneAdresowe.Adres);
            nip = daneAdresowe.Nip;
        }
    }

    public class ApiDaneAdresoweAdres
    {
        public string linia1 { get; set; }
        public string linia2 { get; set; }

        public ApiDaneAdresoweAdres() { }

        public ApiDaneAdresoweAdres(IAdres iAdres)
        {
            if (iAdres is null)
                return;

            linia1 = iAdres.Linia1;
            linia2 = iAdres.Linia2;
        }
    }
}
