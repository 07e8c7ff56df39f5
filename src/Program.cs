namespace NIS_Space
{
    /// <summary>
    /// Entry point: rewrites the payment file named on the command line.
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            ImportFile importFile = new ImportFile();
            importFile.ParseFile();
        }
    }
}
