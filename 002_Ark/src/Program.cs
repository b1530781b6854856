/*
 * Builds the Ark host and returns 1 if the build throws; otherwise it logs the managers and
 * whether they sailed, waits until the exit token is cancelled, and returns 0.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;

namespace Ark.AppLaunch
{
    class Program
    {
        /// <summary>
        /// Starts the Ark host: "--skip-integrity-check" skips the check of .correctness.
        /// </summary>
        static async Task<int> Main(string[] args)
        {
            var log = LogManager.GetCurrentClassLogger();
            var ark = new Ark();
            try
            {
                await ark.Build(args.Contains("--skip-integrity-check"));
            }
            catch (Exception e)
            {
                log.Fatal(e.Message);
                return 1;
            }
            bool sailed = await ark.ArkSailed();
            log.Info("Managers: {0}; sailed: {1}", string.Join(", ", ark.Managers.Select(m => m.ID)), sailed);
            // An infinite delay that ends only on cancellation; ContinueWith swallows the
            // cancellation so the await does not throw.
            await Task.Delay(-1, ark.ExitToken.GetTokenSource().Token).ContinueWith(_ => { });
            LogManager.Shutdown();
            return 0;
        }
    }
}
