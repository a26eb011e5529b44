/*
 * Plain data holder for a document template: an identifier, name and type, plus PDF print settings
 * (template file, copy count, several flags and a culture name). It has no behaviour of its own.
 */
using enova365.DalviVio.UI.Models.Api;
using Soneta.Core;

namespace enova365.DalviVio.UI.Models.Enova
{
    public class DocumentTemplate
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }

        public int pdf_type { get; set; }
        public string pdf_template_file_name { get; set; }

        public bool pdf_param_duplikat { get; set; }
        public int pdf_param_ilosc_kopii { get; set; }
        public bool pdf_param_oryginal { get; set; }
        public bool pdf_param_rabat { get; set; }
        public bool pdf_param_wg_cen { get; set; }

        public string pdf_culture_info { get; set; }
    }
}
