/*
 * A single lazily created Settings object holds the app's fixed configuration: the demo, local,
 * corporate and SSO flags, the server domains, an application-data subfolder, a demo cut-off date
 * and the Flaticon key. Most getters return a field as it is. The domain getters and
 * CredentialsType work out their answers from the flags. Login_local checks credentials against
 * JSON read from an environment variable.
 */
using Newtonsoft.Json;

namespace Slider.Common
{
    public class AppSettings
    {
        public sealed class Settings
        {
            private static volatile Settings instance;
            private static readonly object syncRoot = new object();

            [JsonProperty] private readonly bool isLoginSSO;

            [JsonProperty] private readonly bool isCorporative;

            [JsonProperty] private readonly bool isLocalAuth;

            [JsonProperty] public readonly string AuthType = "none";

            /// <summary>
            /// Corporate mode gives "email". Otherwise AuthType is used, with "none" turned into
            /// "token". With the initial values (isCorporative false, AuthType "none") the result
            /// is "token".
            /// </summary>
            [JsonProperty] public string CredentialsType => !isCorporative ? AuthType == "none" ? "token" : AuthType : "email";

            [JsonProperty] private readonly bool isCharts = true;

            [JsonProperty] private readonly bool isDemo = true;

            private readonly string companyName = "";

            private readonly System.DateTime _demoDate = new System.DateTime(2027, 1, 3); // ограниченное время работы Слайдера

            [JsonProperty]
            private readonly string
                Main_domain = "https://license-api.example"; // основной домен для Сервера лицензий

            [JsonProperty]
            private readonly string Main_domain_web =
                "https://portal.example";

            [JsonProperty]
            private readonly string Slider_app_directory =
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\SA";

            private readonly string
                Temporary_flaticonapikey =
                    "YOUR_FLATICON_API_KEY";

            // Login -> password of local authentication, a JSON object in the setting
            // LOCAL_AUTH_DATA; none is built in.
            private System.Collections.Generic.Dictionary<string, string> LocalAuthData =>
                JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(
                    System.Environment.GetEnvironmentVariable("LOCAL_AUTH_DATA") ?? "{}");

            private Settings()
            {
            }

            public static Settings Instance
            {
                get
                {
                    // This is double-checked locking. The outer test skips the lock once the
                    // object exists. The inner test stops two threads that both saw null from each
                    // creating an instance. Volatile ensures no thread reads the reference before
                    // the object is published.
                    if (instance == null)
                        lock (syncRoot)
                        {
                            if (instance == null) instance = new Settings();
                        }

                    return instance;
                }
            }

            public string GetCompanyName()
            {
                return companyName;
            }

            public bool Login_local(string email, string password)
            {
                // LocalAuthData parses LOCAL_AUTH_DATA again on every call, so a change to the
                // variable counts at the next login. When the variable is unset the map is empty
                // and every login fails. The email lookup and the password comparison are both
                // case-sensitive.
                return LocalAuthData.TryGetValue(email, out var authPassword) && authPassword == password;
            }

            public string GetSliderDirectory()
            {
                return Slider_app_directory;
            }

            public System.DateTime GetDateDemo()
            {
                return _demoDate;
            }

            public bool IsLoginSso()
            {
                return isLoginSSO;
            }

            public string GetFlaticonApiKey()
            {
                return Temporary_flaticonapikey;
            }

            public string GetDomain()
            {
                // Local or demo mode gives an empty string instead of the licence server. Because
                // isDemo starts as true, this method and GetDomainWeb both return "". GetDomainWeb
                // also gives "" in corporate mode.
                return isLocalAuth || isDemo ? "" : Main_domain;
            }

            public string GetDomainWeb()
            {
                return isLocalAuth || isCorporative || isDemo ? "" : Main_domain_web;
            }

            public bool IsCorporative()
            {
                return isCorporative;
            }

            public bool IsCharts()
            {
                return isCharts;
            }

            public bool IsDemo()
            {
                return isDemo;
            }

            public bool IsLocalAuth()
            {
                return isLocalAuth;
            }

            /// <summary>
            /// Newtonsoft writes public members plus private ones marked JsonProperty. That covers
            /// the flags, the domains, the folder and CredentialsType. The private, unmarked fields
            /// companyName, _demoDate and the Flaticon key are left out.
            /// </summary>
            public string ToJSON()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}
