/*
 * Connection settings bound from the UpdateAPI configuration section: server base address and the
 * key sent as x-api-key.
 */
namespace SwUpdateManager.SwUpdateArtifacts.Options
{
    public class UpdateApiOptions
    {
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        public const string APIKEYNAME = "x-api-key";
    }
}
