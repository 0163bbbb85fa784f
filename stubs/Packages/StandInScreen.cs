// Stand-in: the one place where the package stand-ins print to and ask the person at the text screen.
using System;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>
    /// Print shows a line; Ask shows a prompt and returns the next typed line. The platform
    /// stand-in and the tests replace both.
    /// </summary>
    public static class Screen
    {
        public static Action<string> Print = Console.WriteLine;

        /// <summary>True while the loading indicator is shown.</summary>
        public static bool Loading;

        public static Func<string, Task<string>> Ask = prompt =>
        {
            Print(prompt);
            return Task.FromResult(Console.ReadLine());
        };
    }
}
