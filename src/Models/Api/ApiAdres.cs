/*
 * Flattens a Soneta address into a serializable object with snake_case fields, copying each part
 * and the address's own text form. A null or empty source leaves every field null.
 */
using Soneta.Core;
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiAdres
    {
        public string kod_kraju { get; set; }
        public string ulica { get; set; }
        public string nr_domu { get; set; }
        public string nr_lokalu { get; set; }
        public string kod_pocztowy { get; set; }
        public string miejscowosc { get; set; }
        public string poczta { get; set; }
        public string telefon { get; set; }
        public string wojewodztwo { get; set; }

        public string adres_string { get; set; }

        /// <summary>
        /// Gives at most the first 28 characters of telefon: a 30-character number yields its first
        /// 28, a shorter one stays whole, and a null telefon gives null. System.Text.Json leaves it
        /// out of serialized output.
        /// </summary>
        [JsonIgnore]
        public string telefon_substr => telefon?.Substring(0, Math.Min(telefon.Length, 28));


        public ApiAdres() { }


        public ApiAdres(Adres adres)
        {
            if (adres is null || adres.IsEmpty())
                return;            

            kod_kraju = adres.KodKraju;
            ulica = adres.Ulica;
            nr_domu = adres.NrDomu;
            nr_lokalu = adres.NrLokalu;
            kod_pocztowy = adres.KodPocztowyS;
            miejscowosc = adres.Miejscowosc;
            poczta = adres.Poczta;
            telefon = adres.Telefon;
            wojewodztwo = adres.Wojewodztwo.ToString();

            adres_string = adres.ToString();
        }
    }
}
