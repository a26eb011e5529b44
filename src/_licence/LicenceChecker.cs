using System;
using Soneta.Business;
using Soneta.Business.Licence;
using Soneta.Types;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;

namespace enova365.DalviVio.UI._licence
{
    public class LicenceChecker
    {
        public static readonly Date LicenceFrom = new Date(2023, 10, 31); // Data która została sprawdzona na etapie ustalenia formy licencji

        public static readonly string Company = "PRIDAREX";
        public static readonly string DllName = "enova365.DalviVio";
        public static readonly Date Date = new Date(2023, 10, 31);
        public static readonly byte[] PublicKey = System.Text.Encoding.ASCII.GetBytes("ADDIN_PUBLIC_KEY_PLACEHOLDER");

        private static bool checkLicence = true;

        /// <summary>
        /// Runs on every context creation through the _configDalviVio constructor, so a failure
        /// here stops the add-on from being used in that context.
        /// </summary>
        public static void Check(Context cx)
        {
            check(cx);
        }

        private static void check(Context cx)
        {
            try
            {
                if (checkLicence)
                {
                    checkLicenses(cx);
                }
            }
            catch (Exception e)
            {
                // The log folder is read fresh from the session here, so an error is only written
                // to file when LogiDirPath is set; the exception is rethrown either way.
                var enovaConfig = new EnovaConfig(cx.Session);
                ToolsModel.SaveErrorLog(e, enovaConfig);
                throw e;
            }
        }

        private static void checkLicenses(Context cx)
        {
            // sprawda data wygenerowania licencji jest taka sama jak data sprawdzona na etapie ustalenia typu licencjonowania c# (tworzenia formy licencji), oraz data jest jednakowa z danymi w enova
            var isOk = cx.Login.CheckAddinLicence(Company, DllName, PublicKey, Date, false);
            
            if (!isOk)
            {
                // Called only after the key-based check failed, so its result is not needed.
                cx.Login.CheckAddinLicence(Company, DllName, Date, true);
            }

            // Runs after the licence calls, so the warranty date is only compared once neither of
            // them has thrown.
            checkLicencjaGwarancja(cx);
        }

        private static void checkLicencjaGwarancja(Context cx)
        {
            if (cx.Login.GetLicenceData()?.Demo ?? false) return; // Wersja demo - ignorujemy ten warunek.
            var licGwarancja = ToolsModel.GetLicencjaGwarancja(cx);

            // An empty date from GetLicencjaGwarancja, meaning no matching licence or add-on row,
            // also ends up here unless the licence is demo.
            if (licGwarancja < LicenceFrom) // Wersja wymagana jest wyższa niż ta, przypisana do licencji
            {
                throw new Exception(
                    "Zainstalowana wersja dodatku wymaga zakutalizowanej licencji.");
            }
        }


    }
}
