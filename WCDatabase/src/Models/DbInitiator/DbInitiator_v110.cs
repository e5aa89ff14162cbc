using System;
using WCDatabase.Common;
using WCDatabase.Repository;
using WCUtilSDK.Helpers;
using System.Data.Entity;
using WCDatabase.DataModels;

namespace WCDatabase.Models.DbInitiator
{
    class DbInitiator_v110 : IDbInitiator
    {
        /// <summary>
        /// Mostly idempotent: the AddIfNotExist entries keep their first-run values, while the
        /// AddOrUpdate entries (version numbers, limits, query aid type) are overwritten on every
        /// run.
        /// </summary>
        public void Configure(WCCDbContext context)
        {
            var repo = new SystemDefaultRepository(context);

            repo.AddAccountIfNotExist("admin", "aaaaaa", "Administrator of WorldCard Enterprise");

            // the system group every new account joins (AccountRepository.AddAccount)
            repo.AddGroupIfNotExist("Shared", WCCSystemGroupVal.SharedGuid);

            // db server guid
            repo.AddDbInfoIfNotExist<Guid>("db_server_guid", Guid.NewGuid(), false);

            // db major, miner and SI version
            repo.AddOrUpdateDbInfo<int>("db_major_version", 1, false);
            // Together the version entries describe database version 1.2.0, matching
            // db_product_version below; keep them in step.
            repo.AddOrUpdateDbInfo<int>("db_minor_version", 2, false);
            repo.AddOrUpdateDbInfo<int>("db_si_version", 0, false);

            // contact query aid type
            repo.AddOrUpdateDbInfo<int>("db_contact_query_aid_type", 1, false);

            repo.AddOrUpdateDbInfo<string>("db_product_version", "1.2.0", false);

            // favorite category Max count
            repo.AddOrUpdateDbInfo<int>("db_favorite_category_max_count", 100, false);

            // favorite contact Max count
            repo.AddOrUpdateDbInfo<int>("db_favorite_contact_max_count", 1000, false);

            // custom field Max count
            repo.AddOrUpdateDbInfo<int>("db_custom_field_max_count", 16, false);

            // The ticker to mark version of the database
            var now = DateTime.UtcNow;
            // The same 'now' is reused for every timestamp entry below, so on a first run they all
            // start out equal.
            repo.AddDbInfoIfNotExist<DateTime>("db_timestamp", now, false);

            // DbInfo object of system log keep duration
            repo.AddDbInfoIfNotExist<int>("db_system_log_keep_duration", 30, false);

            // DbInfo object of system log clean period
            repo.AddDbInfoIfNotExist<int>("db_system_log_clean_check_duration", 7, false);

            // DbInfo object of system log latest clean time
            repo.AddDbInfoIfNotExist<DateTime>("db_system_log_latest_clean_timestamp", now, false);

            // DbInfo object of is enable my favorite
            repo.AddDbInfoIfNotExist<bool>("db_is_enable_my_favorite", true, false);

            // DbInfo object of custom fields
            repo.AddDbInfoIfNotExist<DateTime>("db_custom_field_last_modified_time", now, false);

            // Db Info object of user permission on categories
            repo.AddDbInfoIfNotExist<DateTime>("db_permission_last_modified_time", now, false);

            // Db Info object of public categories
            repo.AddDbInfoIfNotExist<DateTime>("db_public_category_last_modified_time", now, false);

            // Client timer interval configure
            repo.AddDbInfoIfNotExist<DataModels.DbInfo.GlobalClientConfigure>("db_client_time_interval_configure", new DataModels.DbInfo.GlobalClientConfigure(), false);

            // SMTP configuration for server
            repo.AddDbInfoIfNotExist<DataModels.DbInfo.SMTPConfigure>("db_smtp_configuration", new DataModels.DbInfo.SMTPConfigure(), true);

            // Settings are saved before the root folder is added; the root folder call may not
            // share this save.
            context.SaveChanges();

            // Add root attribute category
            repo.AddRootCategoryIfNotExist("_$<root>$_", WCCSystemCategoryVal.RootGuid);
        }
    }
}
