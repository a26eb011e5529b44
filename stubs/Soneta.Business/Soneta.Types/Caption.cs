// Stand-in for the host ERP's API (Soneta.Types): the caption shown for an enum member.
// Written from the add-on's callers; not the host's code.
using System;

namespace Soneta.Types
{
    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string text) { Text = text; }
        public string Text { get; }
    }
}
