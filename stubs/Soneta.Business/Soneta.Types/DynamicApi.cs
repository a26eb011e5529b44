// Stand-in for the host ERP's API (Soneta.Types.DynamicApi): the attribute the add-on puts on its
// web API methods; written from the add-on's callers.
using System;

namespace Soneta.Types.DynamicApi
{
    /// <summary>
    /// Marks an interface method as a web API method, with its HTTP verb (e.g. "GET", "POST") and
    /// the name it is called by, plus texts for the API description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class DynamicApiMethodAttribute : Attribute
    {
        public DynamicApiMethodAttribute(string httpMethod, string name)
        {
            HttpMethod = httpMethod;
            Name = name;
        }

        public string HttpMethod { get; }

        /// <summary>The method name used in the request path.</summary>
        public string Name { get; }

        /// <summary>A one-line description.</summary>
        public string Summary { get; set; }

        /// <summary>Longer notes, e.g. request examples.</summary>
        public string ImplementationNotes { get; set; }
    }
}
