/*
 * Reads CA key rows from a SQLite file into a map keyed by rid, then by pkindex, each entry
 * holding the expiry, modulus, exponent and hash strings. Rows come back sorted by rid and
 * pkindex. Any exception is logged and returns null instead of a partial map.
 */
using System;
using System.Collections.Generic;
using Common.Data.Utilities;
using Utility;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal class CaKeyFile
    {
        #region Helper classes
        public class CaKey
        {
            public string ExpirationDate;
            public string Modulus;
            public string Exponent;
            public string Hash;
        }
        #endregion Helper classes
        public static Dictionary<string, Dictionary<string, CaKey>>
            ReadFromSqliteDb(string fileName)
        {
            Dictionary<string, Dictionary<string, CaKey>> rids =
                new Dictionary<string, Dictionary<string, CaKey>>();

            try
            {
                SimpleSqlite db = new SimpleSqlite(fileName);
                // Column indexes 0 to 5 below follow the order of this select list.
                db.PrepareAndExecute(
                    "select rid, pkindex, expirydate, modulus, exponent, hash from cakey order by rid, pkindex");
                while (db.Fetch())
                {
                    string rid = db.GetString(0);
                    if (!rids.ContainsKey(rid))
                    {
                        // RID for new key, store new entries
                        rids.Add(rid, new Dictionary<string, CaKey>());
                    }
                    string pkIndex = db.GetString(1);
                    if (!rids[rid].ContainsKey(pkIndex))
                    {
                        // The null placeholder is replaced at once, so a repeated rid and pkindex
                        // pair keeps the last row fetched.
                        rids[rid].Add(pkIndex, null);
                    }
                    rids[rid][pkIndex] = new CaKey()
                    {
                        ExpirationDate = db.GetString(2),
                        Modulus = db.GetString(3),
                        Exponent = db.GetString(4),
                        Hash = db.GetString(5),
                    };
                }
                db.CloseCommand();
                return rids;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, false);
                // An empty table yields an empty map, so null means only that reading failed.
                return null;
            }
        }
    }
}
