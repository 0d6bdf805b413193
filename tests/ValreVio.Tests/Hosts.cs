/*
 * Base class for the integration tests. Each test gets its own temporary Pasta and settings reset
 * to known values. It also gets helpers that edit the shared .config, read the day's log, seed and
 * query the database, and read and write the FTP folder. The config file, log and zip are shared
 * by every test, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using ValreVio.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValreVio.Tests
{
    /// <summary>
    /// The settings and the hosts that hosts.sh starts: the SQL Server stand-in, pyftpdlib and
    /// the UploadPhoto stand-in, whose folder is HOSTS_DIR/uploadphoto.
    /// </summary>
    public abstract class Hosts
    {
        /// <summary>
        /// A new folder for every test instance, so files left by one test never reach another.
        /// </summary>
        protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "fotos-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Resets every key the tests change, because Set writes to the file and a value from the
        /// previous test would otherwise carry over. Derived constructors run after this and can
        /// override it, as FtpTests does for UsaFTP.
        /// </summary>
        protected Hosts()
        {
            Directory.CreateDirectory(Pasta);
            Set("Pasta", Pasta, "UsaFTP", "false", "UsaAPI", "0", "TopEnvios", "0", "BackupArquivos", "0",
                "SobreporFotos", "0", "SenhaAPI", "valrevio");
        }

        /// <summary>Edits the .config as a user does; the program reads it afresh.</summary>
        protected static void Set(params string[] keysAndValues)
        {
            // Opens the config file of the running app domain, the same one the service code
            // reads. Arguments come in key, value pairs, and each key must already exist in
            // appSettings, because the indexer gives null for a missing one.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            for (int i = 0; i < keysAndValues.Length; i += 2)
                config.AppSettings.Settings[keysAndValues[i]].Value = keysAndValues[i + 1];
            config.Save();
        }

        /// <summary>A product code that no other test uses.</summary>
        protected static string NewCode()
        {
            // P plus the first ten hex digits of a GUID in upper case: eleven characters with no
            // underscore or dot, so it reads as one code in names such as code_AZ_1.jpg.
            return "P" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        protected static string Log()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "log" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
            // A missing log gives an empty string, so Contains fails and DoesNotContain passes
            // when nothing was logged that day.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>The day's archive of imported local files, beside the program.</summary>
        protected static string SentZip
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fotos Enviadas", DateTime.Now.ToString("ddMMyyyy") + ".zip"); }
        }

        protected static byte[] Photo(int width, int height, ImageFormat format)
        {
            // A blank bitmap encoded in the requested format; only its size and format matter to
            // the tests.
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>Runs SQL on the database that the settings name; returns the rows it reads.</summary>
        protected static List<object[]> Sql(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var connection = new SqlConnection("Data Source=" + AppSettings.GetAppSettingsValue("Server") + "; Initial Catalog=" + AppSettings.GetAppSettingsValue("DataBase")
                + "; User ID=" + AppSettings.GetAppSettingsValue("User") + "; Password=" + AppSettings.GetAppSettingsValue("Pass")))
            using (var command = new SqlCommand(sql, connection))
            {
                // Values bind in order to @p0, @p1 and so on. Statements that read nothing return
                // an empty list, and bit and uniqueidentifier columns come back as bool and Guid.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>A product with the given colours; returns its id.</summary>
        protected static Guid SeedProduct(string code, params string[] colors)
        {
            var id = Guid.NewGuid();
            // Only ID and Code are written; each colour gets a fresh ID and is linked through
            // ProductID.
            Sql("insert into Product (ID, Code) values (@p0, @p1)", id, code);
            foreach (var color in colors)
                Sql("insert into ProductColor (ID, ProductID, Code) values (@p0, @p1, @p2)", Guid.NewGuid(), id, color);
            return id;
        }

        protected static string UploadPhotoFolder
        {
            // Path.Combine throws if HOSTS_DIR is not set.
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOSTS_DIR"), "uploadphoto", AppSettings.GetAppSettingsValue("ContratoAPI")); }
        }

        /// <summary>Points ServidorFTP at a new, empty folder on the FTP server.</summary>
        protected static void NewFtpFolder()
        {
            // The trailing slash lets FtpPut, FtpGet and FtpList append a relative path to
            // ServidorFTP.
            var folder = "ftp://127.0.0.1:2121/t" + Guid.NewGuid().ToString("N") + "/";
            var request = (FtpWebRequest)WebRequest.Create(folder);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = FtpCredentials();
            request.GetResponse().Close();
            Set("ServidorFTP", folder, "UsaFTP", "true");
        }

        private static NetworkCredential FtpCredentials()
        {
            return new NetworkCredential(AppSettings.GetAppSettingsValue("UsuarioFTP"), AppSettings.GetAppSettingsValue("SenhaFTP"));
        }

        protected static void FtpPut(string path, byte[] content)
        {
            new WebClient { Credentials = FtpCredentials() }.UploadData(AppSettings.GetAppSettingsValue("ServidorFTP") + path, content);
        }

        protected static byte[] FtpGet(string path)
        {
            return new WebClient { Credentials = FtpCredentials() }.DownloadData(AppSettings.GetAppSettingsValue("ServidorFTP") + path);
        }

        /// <summary>The names in an FTP folder, files and folders.</summary>
        protected static List<string> FtpList(string path)
        {
            var request = (FtpWebRequest)WebRequest.Create(AppSettings.GetAppSettingsValue("ServidorFTP") + path);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = FtpCredentials();
            var names = new List<string>();
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    names.Add(Path.GetFileName(line));
            return names;
        }
    }
}
