/*
 * Supplies fixed configuration values: the license module id, a user PIN, the release version and
 * type, and the endpoints and project name used for error and log reporting.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
	public sealed class GeneralConstantsService : IGeneralConstantsService
	{
      public int PluginLicenseModuleId => PluginLicense;
      
		public const int PluginLicense = 21016318;
      
      public string IikoUserPin => "<user-pin>";
      
      public const string Version = "0.6.28";
      
      public string ReleaseVersion => Version;

		public string SentryDsn => "https://<sentry-key>@sentry.example/78";

		public string ElkUrl => "https://crm4rest.elk.example";

		public string ProjectName => "iiko-braleria-kitchen";

		public string ReleaseType => "dev";
	}
}
