using System;
using System.Reflection;
using Xunit;

// The tests share the translation manager, the thread's UI culture and the registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// AppHelper, XmlResourceReader and RegSys read the entry assembly, which the test host does
    /// not have. Running this assembly once makes it the entry assembly, as the program is when it
    /// runs: its title and company name the registry key, its name the translation files.
    /// </summary>
    public static class Program
    {
        static Program()
        {
            if (Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(Program).Assembly.Location);
            }
        }

        public static void EnsureEntryAssembly()
        {
        }

        private static void Main()
        {
        }
    }
}
