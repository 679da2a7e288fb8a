namespace App.Services
{
    public static class ParameterService
    {
        // The AppsFlyer dev key of the app's account; a placeholder until the account's key is set.
        private const string AppsFlyerDevKey = "APPSFLYER_DEV_KEY";

        public static string GetAppsFlyerDevKey()
        {
            return AppsFlyerDevKey;
        }
    }
}
