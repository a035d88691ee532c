/*
 * Keeps a local SQLite list of named devices in LocationDB.db, pairing a Name with a DeviceID, and
 * resolves a name to a device ID or, through a second file SMSPartnerPDB.db, to a phone number.
 * Every method opens its own connection in the personal folder and closes it before returning; the
 * only instance state is PDBitemlist, rewritten by SearchDeviceByName. CreateDB, NameExist,
 * ReadData and ReadDataByName create the LocationDB table when the file was missing, while
 * SaveToDB, SearchDeviceByName and DeleteFromDB expect it there. Lookups match by substring with
 * LIKE, deletion by exact name.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlvaVel.Helpers
{
    class DB_Partner
    {
        /// <summary>
        /// Returns true when the file was already present or the table was created, and false only
        /// if creating it threw; the Task.Delay gives the method an await.
        /// </summary>
        public async Task<bool> CreateDB()
        {
            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);
            await Task.Delay(1);
           
            if (ifExist == true)
            {
               
                return true;
            }
            else
            {
                // create the sqllite connection
                try
                {
                    string databasePath = System.IO.Path.Combine(documentsPath, Filename);
                    using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    db.CreateTable<LocationDB>();
                    db.Close();
                    return true;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Two-step lookup: the first LocationDB row whose name contains Name gives a DeviceID,
        /// then the first SMSDB row whose DeviceID contains that ID gives the phone number. "NF"
        /// comes back when either database file is missing and "NE" when either lookup finds no
        /// row.
        /// </summary>
        public async Task<string> SearchSMSDeviceByName(string Name)
        {
            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The check comes before the connection opened next, which with the Create flag would
            // make the file.
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);
            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            if (ifExist == false)
            {
                return "NF";
            }
            // Query

                var ReturnDB = db.Query<LocationDB>
                        ("select * from LocationDB where Name Like ?", "%" + Name + "%")
                           .FirstOrDefault();
                if (ReturnDB != null)
                {
                string _deviceID = ReturnDB.DeviceID;

                // The first connection is closed before the second file is opened, so only one is
                // in use at a time.
                db.Close();
                //  Now read the phone number from the SMSPartnerPDB


                string SMSfilename = "SMSPartnerPDB.db";          
                var SMSifExist = System.IO.File.Exists(documentsPath + "/" + SMSfilename);
                var SMSdatabasePath = System.IO.Path.Combine(documentsPath, SMSfilename);
                if (SMSifExist == false)
                {
                    return "NF";
                }
                using var SMSdb = new SQLiteConnection(SMSdatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                // Query

                var SMSReturnDB = SMSdb.Query<SMSDB>
                        ("select * from SMSDB where DeviceID Like ?", "%" + _deviceID + "%")
                           .FirstOrDefault();
                SMSdb.Close();
                if(SMSReturnDB != null)
                {
                    return SMSReturnDB.Phone;
                }
                else
                {
                    return "NE";
                }
              
  
                }
                else
                {
                    db.Close();
                    return "NE";
                }
            
            
        }

        /// <summary>
        /// Same substring test as the lookups: true when at least one name contains the text, with
        /// the table created first if the file was new.
        /// </summary>
        public async Task<bool> NameExist(string Name)
        {
            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            if (ifExist == false)
            {
                try
                {
                     db.CreateTable<LocationDB>();
                }
                catch (Exception e)
                {

                }
            }
            // Query
            List<LocationDB> ReturnDB = db.Query<LocationDB>
                       ("select * from LocationDB where Name Like ?", "%" + Name + "%")
                          ;

            db.Close();
            if (ReturnDB.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts without checking for an existing name, so saving the same Name twice leaves two
        /// rows.
        /// </summary>
        public async Task<bool> SaveToDB(string Name, string DeviceID)
        {


            string Filename = "LocationDB.db";

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);

            // Insert into the SQLLite
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            LocationDB ReturnDB = new LocationDB();
            ReturnDB.Name = Name;
            ReturnDB.DeviceID = DeviceID;

                db.Insert(ReturnDB);
                db.Close();
       
            return true;


        }
        /// <summary>
        /// Holds the device IDs matched by the latest SearchDeviceByName call; each call replaces
        /// it with a new list.
        /// </summary>
        List<string> PDBitemlist;
        /// <summary>
        /// Returns every row, or an empty list when the file did not exist, in which case the table
        /// is created so later queries find it.
        /// </summary>
        public async Task<List<LocationDB>> ReadData()
        {
            List<LocationDB> PartnerList = new List<LocationDB>();
            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            if (ifExist == true)
            { 
                
            
            // The count check only skips the loop for an empty table; iterating
            // Table<LocationDB>() runs a second query.
            if (db.Table<LocationDB>().Count() != 0)
            {
                    foreach (LocationDB dbuc in db.Table<LocationDB>())
                    {
                        PartnerList.Add(dbuc);
                    }
                }

            }
            else
            {
                   try
                {
                   db.CreateTable<LocationDB>();
                }
                catch (Exception e)
                {

                }
            }
           
            db.Close();
            await Task.Delay(1);
            return PartnerList;
        }


        /// <summary>
        /// Same flow as ReadData but yields only the Name of each row, in the order the table
        /// returns them.
        /// </summary>
        public async Task<List<string>> ReadDataByName()
        {
            List<string> itemlist = new List<string>();
            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);
            
            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            if (ifExist == true)
            {


                if (db.Table<LocationDB>().Count() != 0)
                {
                    foreach (LocationDB dbuc in db.Table<LocationDB>())
                    {
                        itemlist.Add(dbuc.Name);
                    }
                }

            }
            else
            {
                try
                {
                    db.CreateTable<LocationDB>();
                   
                }
                catch (Exception e)
                {

                }
            }
            db.Close();
            await Task.Delay(1);
            return itemlist;
        }


        public async Task<string> SearchDeviceByName(string Name)
        {

            string Filename = "LocationDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            // Query
            List<LocationDB> ReturnDB = db.Query<LocationDB>("select * from LocationDB where Name Like ?", "%" + Name + "%");
            PDBitemlist = new List<string>();
            if (ReturnDB.Count > 0)
            {
                PDBitemlist.Clear();
                foreach (var dbContent in ReturnDB)
                {
                    PDBitemlist.Add(dbContent.DeviceID);
                }
                db.Close();

                // All matches are collected but only the first device ID is returned; names
                // "Garage" and "Garage 2" both match "Garage" and the first row read wins.
                return PDBitemlist[0];
            }
            else
            {
                db.Close();
                // This lookup signals no match with "Kein Eintrag", not the "NE" used by
                // SearchSMSDeviceByName.
                return "Kein Eintrag";
            }
        }


        /// <summary>
        /// Removes only the first row whose Name equals the argument exactly, inside a transaction,
        /// and returns true whether or not a row was deleted.
        /// </summary>
        public async Task<bool> DeleteFromDB(string Name)
        {
            string Filename = "LocationDB.db";

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);




            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

           
            var ReturnDB = db.Query<LocationDB>
                        ("select * from LocationDB where Name = ?", Name)
                           .FirstOrDefault();
            if (ReturnDB != null)
            {
                db.RunInTransaction(() => {
                    db.Delete(ReturnDB);
                });

            }
            db.Close();
            return true;


        }
    }

    /// <summary>
    /// Row type for LocationDB.db; Id is filled by SQLite on insert.
    /// </summary>
    public class LocationDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string DeviceID { get; set; }
    }


    /// <summary>
    /// Row type read from SMSPartnerPDB.db, linking a DeviceID to a Phone; this class only queries
    /// it and never creates or writes that table.
    /// </summary>
    public class SMSDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Phone { get; set; }
        public string DeviceID { get; set; }
    }
}
