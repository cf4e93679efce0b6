/*
 * Maps an application id to the pair of Facebook and HOA client credentials for that build,
 * falling back to the international pair for any id not in the table. The table is rebuilt on
 * every call and holds no state between calls.
 */
using System.Collections.Generic;

namespace Drive.Utils
{
    internal static class HoaCredentialConfiguration
    {
        internal static Credentials GetCredentialsById(string appId)
        {
            Credentials internationalCredentials = new Credentials()
            {
                FacebookCredential = "YOUR_FACEBOOK_APP_ID_INTERNATIONAL",
                HOAClientId = "YOUR_HOA_CLIENT_ID_INTERNATIONAL"
            };

            // unknown application, return international application crededentials
            Dictionary<string, Credentials> credentialsList = new Dictionary<string, Credentials>()
            {
                // value_add
                {"4da9332c-80dc-464b-b47f-664b1ffe5400",
                 new Credentials()
                 {
                    FacebookCredential = "YOUR_FACEBOOK_APP_ID_VALUE_ADD",
                    HOAClientId = "YOUR_HOA_CLIENT_ID_VALUE_ADD"
                 }
                },
                // OEM
                {"9a0f7585-9f16-47d5-8041-28018fcea606",
                 new Credentials()
                 {
                    FacebookCredential = "YOUR_FACEBOOK_APP_ID_OEM",
                    HOAClientId = "YOUR_HOA_CLIENT_ID_OEM"
                 }
                },
                // value_add_plus
                {"31bbc68c-503e-4561-8d85-a294d54df06f",
                 new Credentials()
                 {
                    FacebookCredential = "YOUR_FACEBOOK_APP_ID_VALUE_ADD_PLUS",
                    HOAClientId = "YOUR_HOA_CLIENT_ID_VALUE_ADD_PLUS"
                 }
                },
                // OEM_plus
                {"011d5035-98a6-486c-9dbc-59da809ca325",
                 new Credentials()
                 {
                    FacebookCredential = "YOUR_FACEBOOK_APP_ID_OEM_PLUS",
                    HOAClientId = "YOUR_HOA_CLIENT_ID_OEM_PLUS"
                 }
                },
                // International application
                {"91cccbd6-d507-4ec8-8b28-4b398322a494",
                    internationalCredentials
                }
            };

            // Unknown ids get the same object the international key maps to, so both paths return
            // one shared instance per call. A null appId makes ContainsKey throw
            // ArgumentNullException rather than fall back.
            if (!credentialsList.ContainsKey(appId))
            {                
                return internationalCredentials;
            }

            return credentialsList[appId];
        }
    }

    /// <summary>
    /// Plain holder for one credential pair. Fresh instances are created on every lookup, so
    /// changing a returned object does not affect later calls.
    /// </summary>
    class Credentials
    {
        public string FacebookCredential { get; set; }
        public string HOAClientId { get; set; }
    }
}
