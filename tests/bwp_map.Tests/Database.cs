using System;
using System.Configuration;
using System.Data.SqlClient;
using Support.dal;

namespace bwp_map.Tests
{
    /// <summary>
    /// The data layer for the tests, on the SQL Server stand-in that scripts/test.sh starts (the
    /// connection strings in App.config): initialised once for every test class, plus direct SQL
    /// on the portal database for what the program's classes do not read back.
    /// </summary>
    static class Database
    {
        static readonly Random random = new Random();
        static readonly string portal;

        static Database()
        {
            // Under Mono, creating an HttpContext (RequestHandlerBaseTests) replaces the configuration
            // system, after which ConfigurationManager.AppSettings no longer holds App.config. So the
            // settings are read from this assembly's config file and put back where the data layer
            // reads them (once, in Initialize) when they are missing.
            var settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            foreach (string key in new[] { "DBConnectionString_map", "DBConnectionString2" })
                if (ConfigurationManager.AppSettings[key] == null)
                    ConfigurationManager.AppSettings.Set(key, settings[key].Value);
            portal = settings["DBConnectionString2"].Value;
            ssDataAccessManager.Initialize();
        }

        /// <summary>Makes sure the data layer is initialised (the static constructor runs once).</summary>
        public static void Use()
        {
        }

        /// <summary>A number not used by earlier runs against the same stand-in (user ids, IP parts).</summary>
        public static int Unique(int max)
        {
            lock (random) return random.Next(1, max);
        }

        /// <summary>Runs a query on the portal database (DBConnectionString2) and gives back its first value.</summary>
        public static object PortalScalar(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(portal))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Runs a query on the portal database and gives back the first row, or null.</summary>
        public static object[] PortalRow(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(portal))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    return row;
                }
            }
        }
    }
}
