/*
 * Splits a connection string on ';' and takes the endpoint, key name and key value out of it by
 * fixed prefix lengths. A part that is absent leaves its property null.
 */
namespace AlvaVel.Services
{
    public class FENSAVELConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }

        public FENSAVELConnectionStringUtility(string connectionString)
        {
            string[] parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Endpoint"))
                {
                    this.Endpoint = "https"+parts[i].Substring(11);
                }

                if (parts[i].StartsWith("SharedAccessKeyName"))
                {
                    this.SasKeyName = parts[i].Substring(20);
                }
                    

                // The '=' in this prefix keeps SharedAccessKeyName parts out of this branch.
                if (parts[i].StartsWith("SharedAccessKey="))
                {
                    this.SasKeyValue = parts[i].Substring(16);
                }
                   
            }
        }
    }
}
