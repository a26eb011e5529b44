/*
 * Summarises a trade document as a related-document entry: identity, definition symbol and name,
 * full number, date and gross value. A null document leaves every property at its default.
 */
using Soneta.Business;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using System;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiDokumentHandlowyRelacja
    {
        public int id { get; set; }
        public string guid { get; set; }
        public string definicja_symbol { get; set; }
        public string definicja_nazwa { get; set; }
        public string numer_pelny { get; set; }
        public string data { get; set; }
        public bool od_brutto { get; set; }
        public decimal wartosc { get; set; }

        public ApiDokumentHandlowyRelacja() { }

        public ApiDokumentHandlowyRelacja(DokumentHandlowy dokument, List<ApiParameter> parameters = null)
        {
            if (dokument is null)
                return;

            id = dokument.ID;
            guid = dokument.Guid.ToString();
            // Definicja is read with null-conditional access, so a document without a definition
            // gives a null symbol and name.
            definicja_symbol = dokument.Definicja?.Symbol;
            definicja_nazwa = dokument.Definicja?.Nazwa;
            numer_pelny = dokument.Numer.Pelny;
            data = dokument.Data.ToString("yyyy-MM-dd");
            od_brutto = dokument.OdBrutto;
            // wartosc always takes BruttoCy, whatever od_brutto says, and data is written as
            // yyyy-MM-dd.
            wartosc = dokument.BruttoCy.Value;
        }


    }


}
