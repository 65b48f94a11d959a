using System;
using System.Collections.Generic;
using System.Net;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        /// <summary>
        /// Client of the DordeRo login and versions server, whose root address is the
        /// DSAPIAddress of the application settings ("DSGlobalConfig"). POST {root}/login takes
        /// {"username", "password"} and answers {"success", "token", "tags", "maxPortfolioSize"};
        /// GET {root}/versions answers [{"published", "version"}].
        /// </summary>
        public class DSAPI
        {
            private LogMessenger LogMessenger { get; set; }
            private string APIRoot { get; set; }

            public DSAPI(LogMessenger logMessenger)
            {
                this.LogMessenger = logMessenger;
                this.APIRoot = SettingsService.LoadSettingsConfig("DSGlobalConfig", new AppConfig()).DSAPIAddress;
            }

            /// <summary>
            /// Returns the server's answer as it comes, or "failed" when no server address is set
            /// or no server answers.
            /// </summary>
            public string Login(string user, string password)
            {
                if (string.IsNullOrEmpty(APIRoot))
                {
                    LogMessenger.AppendSilentError("Login server address is not set.");
                    return "failed";
                }
                string body = JsonConvert.SerializeObject(new { username = user, password = password });
                string response = PostRequest(LogMessenger, $"{APIRoot}/login", new WebHeaderCollection(), body, "application/json");
                return response ?? "failed";
            }

            /// <summary>
            /// Versions the server offers: Key tells whether the version is published, Value is
            /// the version ("a.b.c.d"). Empty when no server answers.
            /// </summary>
            public List<KeyValuePair<bool, string>> GetVersions()
            {
                List<KeyValuePair<bool, string>> versions = new List<KeyValuePair<bool, string>>();
                if (string.IsNullOrEmpty(APIRoot))
                {
                    return versions;
                }
                string response = GetRequest(LogMessenger, $"{APIRoot}/versions");
                if (response != null)
                {
                    try
                    {
                        foreach (JToken version in JArray.Parse(response))
                        {
                            versions.Add(new KeyValuePair<bool, string>((bool)version["published"], (string)version["version"]));
                        }
                    }
                    catch (Exception e)
                    {
                        LogMessenger.AppendSilentError($"Versions answer could not be read: {e.Message}");
                        versions.Clear();
                    }
                }
                return versions;
            }
        }
    }
}
