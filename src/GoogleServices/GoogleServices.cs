/*
 * Maps a JSON configuration document onto plain classes for Newtonsoft.Json. GoogleService is the
 * root: it holds project details, an array of per-app Client entries and a version number. Each
 * Client nests its app id, package name, API keys and services. GoogleServiceParameter is a
 * separate flat holder for five string values and has no JSON mapping of its own.
 */
using Newtonsoft.Json;

namespace App.Droid.GoogleServices
{
    public class GoogleService
    {
        [JsonProperty("project_info")]
        public ProjectInfo ProjectInfo { get; set; }

        [JsonProperty("client")]
        public Client[] Client { get; set; }

        [JsonProperty("configuration_version")]
        public long ConfigurationVersion { get; set; }
    }

    public class Client
    {
        [JsonProperty("client_info")]
        public ClientInfo ClientInfo { get; set; }

        /// <summary>
        /// Typed as object[], so each entry deserializes as an untyped JSON token rather than a
        /// fixed class.
        /// </summary>
        [JsonProperty("oauth_client")]
        public object[] OauthClient { get; set; }

        /// <summary>
        /// Only current_key is mapped in each entry, and Newtonsoft ignores the entry's other keys
        /// by default.
        /// </summary>
        [JsonProperty("api_key")]
        public ApiKey[] ApiKey { get; set; }

        [JsonProperty("services")]
        public Services Services { get; set; }
    }

    public class ApiKey
    {
        [JsonProperty("current_key")]
        public string CurrentKey { get; set; }
    }

    public class ClientInfo
    {
        [JsonProperty("mobilesdk_app_id")]
        public string MobilesdkAppId { get; set; }

        [JsonProperty("android_client_info")]
        public AndroidClientInfo AndroidClientInfo { get; set; }
    }

    public class AndroidClientInfo
    {
        [JsonProperty("package_name")]
        public string PackageName { get; set; }
    }

    public class Services
    {
        [JsonProperty("appinvite_service")]
        public AppinviteService AppinviteService { get; set; }
    }

    public class AppinviteService
    {
        [JsonProperty("other_platform_oauth_client")]
        public object[] OtherPlatformOauthClient { get; set; }
    }
   
    public class ProjectInfo
    {
        [JsonProperty("project_number")]
        public string ProjectNumber { get; set; }

        [JsonProperty("firebase_url")]
        public string FirebaseUrl { get; set; }

        [JsonProperty("project_id")]
        public string ProjectId { get; set; }

        [JsonProperty("storage_bucket")]
        public string StorageBucket { get; set; }
    }

    public class GoogleServiceParameter
    {

        /// <summary>
        /// These properties carry no JsonProperty attributes, so they are not tied to the
        /// snake_case keys above and hold whatever values are assigned to them.
        /// </summary>
        public string ApplicationId { get; set; }  
        public string ApiKey { get; set; }
        public string StorageBucket { get; set; }
        public string DataBaseUrl { get; set; }
        public string ProjectId { get; set; }

    }

}
