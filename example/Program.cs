using System;

namespace Example
{
    /// <summary>The start: does the web host's part for the business layer.</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("BELDARIO.Exam.BLL start");
            return 0;
        }
    }
}
