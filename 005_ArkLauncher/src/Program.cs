/*
 * Starts each command-line argument as a program, then blocks until the launcher signals that one
 * has exited.
 */
namespace ArkLauncher
{
    class Program
    {

        static void Main(string[] args)
        {
            MultiProcessLauncher launcher = new MultiProcessLauncher();

            foreach (var process in args)
            {
                launcher.RunProcess(process);
            }

            launcher.Exited.WaitOne();
        }
    }
}
