/*
 * Pulls the endpoint, key name and key out of a ';'-separated connection string by fixed prefix
 * lengths. Parts with other names are ignored, and a missing part leaves its property null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace AlvaVel.Services
{
    // helper class to parse out individual components of connectionString
    public class EVMERIOConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }

        public EVMERIOConnectionStringUtility(string connectionString)
        {
            var parts = connectionString.Split(';');
            foreach (var part in parts)
            {
                if (part.StartsWith("Endpoint"))
                {
                    this.Endpoint = "https" + part.Substring(11);
                }
                if (part.StartsWith("SharedAccessKeyName"))
                {
                    this.SasKeyName = part.Substring(20);
                }
                // The "=" in this prefix keeps it from matching the key-name part, and the
                // key-name test above does not match this part.
                if (part.StartsWith("SharedAccessKey="))
                {
                    this.SasKeyValue = part.Substring(16);
                }
            }
        }
    }
}
