/*
 * SQLite-net table row with an auto-incremented integer key, a name and a device ID.
 */
using SQLite;

namespace AlvaVel
{
    public class LocationDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string DeviceID { get; set; }
    }
}
