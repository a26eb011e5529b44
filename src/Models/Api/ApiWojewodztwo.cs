/*
 * Pairs a Wojewodztwa enum value with a display name. The name is read by reflection from the
 * CaptionAttribute on the matching enum field.
 */
using Soneta.Core;
using Soneta.Types;
using System.Linq;
using System.Reflection;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiWojewodztwo
    {
        public Wojewodztwa id { get; set; }
        public string nazwa { get; set; }
        public ApiWojewodztwo() { }
        public ApiWojewodztwo(Wojewodztwa wojewodztwo)
        {
            id = wojewodztwo;
            var fi = wojewodztwo.GetType().GetField(wojewodztwo.ToString());
            CaptionAttribute? attrib = fi?.GetCustomAttributes(typeof(CaptionAttribute), false).FirstOrDefault() as CaptionAttribute;
            // When no matching field or caption exists, such as for an undefined value, the enum
            // value's own ToString text is used.
            nazwa = attrib?.Text ?? wojewodztwo.ToString();
        }
    }
}
