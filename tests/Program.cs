using iMobCore.Droid.DependencyServices;
using Xunit;

// The device's state is static: tests that set it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iMobServiceEasy.Tests
{
    public static class Program
    {
        /// <summary>
        /// With "exit", the app exits as DS_Tools makes it; a return means that it did not.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "exit")
                new DS_Tools().ExitApplication();
            return 0;
        }
    }
}
