namespace eqo
{
    /// <summary>
    /// The program's hidden string table; its data is not in the sources, so each entry is
    /// returned as a text naming its number.
    /// </summary>
    internal static class ad
    {
        internal static string amv(int entry)
        {
            return "amv(" + entry + ")";
        }
    }
}
