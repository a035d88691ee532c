/*
 * Stores offline copies of articles in the SQLite file OfflineDB.db in the personal folder, one
 * OfflineDB row per article with label, picture link, content and creation time. Each method
 * builds the path itself and opens and closes its own connection, so calls share no connection
 * state. CreateDB and ArtikelExist create the table when the file is absent, while SaveToDB and
 * DeleteFromDB expect it to exist already.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlvaVel.Helpers
{
    class DB_OfflineDB
    {
        public async void CreateDB()
        {
            string Filename = "OfflineDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
         
            // The existence check runs before any connection is opened, because opening with the
            // Create flag makes the file and the check would then always succeed.
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);
            if (ifExist == false)
            {


                // create the sqllite connection
                try
                {
                    string databasePath = System.IO.Path.Combine(documentsPath, Filename);
                    using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    db.CreateTable<OfflineDB>();
                    db.Close();
                }
                catch { }
            }
               
         

        }



        /// <summary>
        /// Matches by substring: "Kit" becomes "%Kit%" and finds a label "Kitchen", and SQLite's
        /// LIKE ignores ASCII case, so any label containing the text gives true.
        /// </summary>
        public async Task<bool> ArtikelExist(string Artikel)
        {
            string Filename = "OfflineDB.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var ifExist = System.IO.File.Exists(documentsPath + "/" + Filename);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            if (ifExist == false)
            {
                try
                {
                    // The table is created only for a newly made file; the empty catch lets the
                    // query below run even if creation throws.
                    db.CreateTable<OfflineDB>();
                }
                catch (Exception e)
                {

                }
            }
            // Query
            List<OfflineDB> ReturnDB = db.Query<OfflineDB>
                       ("select * from OfflineDB where Label Like ?", "%" + Artikel + "%")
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

        public async Task<bool> SaveToDB(string Artikel, string Link, string content)
        {


            string Filename = "OfflineDB.db";

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);

            // Insert into the SQLLite
            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            OfflineDB OfflineDB = new OfflineDB();
            OfflineDB.Label = Artikel;
            OfflineDB.PictureLink = Link;
            OfflineDB.Content = content;
            // The creation time is stored as text formatted by the current culture, not as a date
            // column.
            OfflineDB.CreationDate = DateTime.Now.ToString();
            db.Insert(OfflineDB);
            db.Close();

            return true;


        }



        public async Task<bool> DeleteFromDB(string Artikel)
        {
            string Filename = "OfflineDB.db";

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string databasePath = System.IO.Path.Combine(documentsPath, Filename);




            using var db = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        
            // Exact match on the label; only the first matching row is deleted, so duplicates
            // stay, and true is returned whether or not a row was found.
            var ReturnDB = db.Query<OfflineDB>
                        ("select * from OfflineDB where Label = ?", Artikel)
                           .FirstOrDefault();
            if(ReturnDB != null)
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
    /// Table row mapped by sqlite-net; Id is assigned by SQLite on insert, so new objects leave it
    /// at zero.
    /// </summary>
    public class OfflineDB
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Label { get; set; }
        public string PictureLink { get; set; }
        public string Content { get; set; }
        public string CreationDate { get; set; }
    }
}
