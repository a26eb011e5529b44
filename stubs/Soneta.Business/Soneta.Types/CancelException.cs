// Stand-in for the host ERP's API (Soneta.Types): value types the add-on calls; written from the add-on's callers.
using System;

namespace Soneta.Types
{
    /// <summary>Thrown when an operation is cancelled; the add-on catches it and carries on.</summary>
    public class CancelException : Exception
    {
        public CancelException()
        {
        }

        public CancelException(string message) : base(message)
        {
        }
    }
}
