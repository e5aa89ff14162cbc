/*
 * Checks database credentials and rewrites a web.config's connection strings from the user's
 * settings. Testing proves the server and account work by creating a throwaway database, writing a
 * row and dropping it. Apply backs the config up, then points every connection string at a
 * per-entry database. Both report their steps through the progress callback in call order and
 * return a RetCode for the failures they check.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using log4net;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Threading;

namespace TTDbConfiger
{
    class ConfigModifier
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UserModel Model { get; private set; }

        public ConfigModifier(UserModel model)
        {
            Model = model;
        }

        /// <summary>
        /// Returns Error_InvalidParameters before reporting any progress if the model fails its
        /// check. Every exception from connecting, creating, inserting or deleting maps to
        /// Error_InvalidConnectionString.
        /// </summary>
        public RetCode Testing(Action<ProgressCode> progress)
        {
            if (!Model.IsValidParameters())
            {
                return RetCode.Error_InvalidParameters;
            }

            progress(ProgressCode.PrepareConnecting);
            Thread.Sleep(1000);
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = Model.DBServer;
            // A fresh GUID in "N" format (32 hex digits, no dashes) makes the catalog name unique.
            // For example, prefix "tt" gives tt_testing_ followed by those digits, so the test
            // never touches an existing database.
            builder.InitialCatalog = Model.DatabasePrefix + "_testing_" + Guid.NewGuid().ToString("N");
            builder.UserID = Model.Account;
            builder.Password = Model.Password;
            builder.MultipleActiveResultSets = true;

            try
            {
                // The connection comes from EF's configured connection factory (SQL Server by
                // default), once the context has loaded its configuration.
                using (var dbContext = new DbModel.TestDbContext(builder.ToString()))
                {
                    progress(ProgressCode.CreateTable);
                    // Creates the whole database and its Test table from the context's model. The
                    // insert below then proves write rights, not just a login.
                    dbContext.Database.CreateIfNotExists();

                    progress(ProgressCode.Inserting);
                    var obj = new DbModel.Test() { Field = "testing" };
                    dbContext.TestSet.Add(obj);
                    dbContext.SaveChanges();

                    progress(ProgressCode.Clearing);
                    dbContext.Database.Delete();
                }
            }
            catch(Exception ex)
            {
                log.Error($"Failed to build DB connection, {ex.Message}");
                return RetCode.Error_InvalidConnectionString;
            }

            progress(ProgressCode.EndTestConnection);
            return RetCode.Success;
        }


        /// <summary>
        /// Progress runs StartApply, BackupConfig, OpenConfig, UpdateConfig, EndUpdateConfig. A
        /// missing file and a failed backup return their own codes before the config is opened.
        /// </summary>
        public RetCode Apply(Action<ProgressCode> progress)
        {
            if (!Model.IsValidParameters())
            {
                return RetCode.Error_InvalidParameters;
            }

            progress(ProgressCode.StartApply);
            Thread.Sleep(1000);
            var exist = System.IO.File.Exists(Model.WebConfigFilePath);
            if (!exist)
            {
                return RetCode.Error_FileNotFound;
            }

            try
            {
                string backupFilePath = Model.WebConfigFilePath + ".orig";
                // Overwrites any earlier backup, so the .orig file holds the config as it was just
                // before this run.
                System.IO.File.Copy(Model.WebConfigFilePath, backupFilePath, true);
                progress(ProgressCode.BackupConfig);
            }
            catch(Exception ex)
            {
                log.Error($"Failed to backup original config file. {ex.Message}");
                return RetCode.Error_FailedToBackupFile;
            }

            progress(ProgressCode.OpenConfig);
            XDocument doc;
            // DTDs are ignored and no resolver is set, so loading fetches no external entities.
            var readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(Model.WebConfigFilePath, readerSettings))
            {
                doc = XDocument.Load(reader);
            }
            var connStrElements = doc.Element("configuration").Element("connectionStrings").Elements("add").ToList();
            foreach (var element in connStrElements)
            {
                var key = element.Attribute("name").Value;

                //update file element's value
                var connBuilder = new SqlConnectionStringBuilder();
                connBuilder.DataSource = Model.DBServer ?? string.Empty;
                // Each entry gets its own catalog from the prefix and its lowercased name, e.g.
                // prefix "tt" and name "Orders" give tt_orders. The old connection string is
                // replaced entirely.
                connBuilder.InitialCatalog = Model.DatabasePrefix + "_" + key.ToLowerInvariant();
                connBuilder.UserID = Model.Account ?? string.Empty;
                connBuilder.Password = Model.Password ?? string.Empty;
                connBuilder.MultipleActiveResultSets = true;
                var connectString = connBuilder.ToString();

                element.Attribute("connectionString").SetValue(connectString);
            }
            progress(ProgressCode.UpdateConfig);
            doc.Save(Model.WebConfigFilePath);
            Thread.Sleep(1000);
            progress(ProgressCode.EndUpdateConfig);
            return RetCode.Success;
        }


    }
}
