/*
 * Declares a static FromTo field so the assembly references Soneta.Types at compile time.
 */
namespace SonetaAddon;

public static class EnsureSonetaTypesReferenceClass
{
    private static readonly Soneta.Types.FromTo EnsureSonetaTypesReferenceVariable;
}
