/*
 * Splits a connection string on ';' into the endpoint, shared access key name and key, each by
 * prefix.
 */
using System;

namespace AlvaVel
{
    public class BW8ConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }

        public BW8ConnectionStringUtility(string connectionString)
        {
            var parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Endpoint")) Endpoint = "https" + parts[i].Substring(11);
                if (parts[i].StartsWith("SharedAccessKeyName")) SasKeyName = parts[i].Substring(20);
                // The trailing '=' keeps this from matching SharedAccessKeyName parts.
                if (parts[i].StartsWith("SharedAccessKey=")) SasKeyValue = parts[i].Substring(16);
            }
        }
    }
}
