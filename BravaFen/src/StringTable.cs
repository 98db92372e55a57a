// Stands in for the project's hidden string table, which is not in the repository: no entry is decoded, each id gives a fixed token of its own.
namespace BravaFen
{
    internal static class StringTable
    {
        internal static string Lookup(int id) => "#" + id;
    }
}
