/*
 * Tests the login, server information, logout, client-record and token checks of the web service.
 * Login builds a login request whose account, password and client timestamp are each encrypted
 * with AES256Cipher under LoginKey and one fresh IV, with the timestamp as the only value the
 * tests vary. The login tests post it to versioned routes and compare return codes; the signed-in
 * test uses Api.Admin and then logs out; the client-record test calls WSAccountCore directly
 * against the database. Every test except the version test opens Api.Database() first.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using GalreRix;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCWebService.Core.Account;
using WCWebService.Models;
using WCWebService.Models.Account;
using WCWebService.Models.Base;
using WCWebService.Models.Server;
using Xunit;

namespace Tests.WebService
{
    [Collection("Database")]
    public class ServerAndAccountTests
    {
        // The login key as the code holds it (a placeholder; the clients' key is not known).
        private const string LoginKey = "AES256_KEY_PLACEHOLDER";

        /// <summary>
        /// All three encrypted fields share one IV, which is sent in the IV field; the timestamp is
        /// both encrypted as "yyyy-MM-dd HH:mm:ss" text and sent plain in ClientTimeUTC, and each
        /// call uses a new ClientGuid.
        /// </summary>
        private static WSAccount_v101 Login(DateTime clientTimeUtc)
        {
            var cipher = new AES256Cipher();
            var iv = cipher.GenerateIV();
            return new WSAccount_v101
            {
                EncryptAccount = cipher.EncodeToBase64String("user", LoginKey, iv),
                EncryptPassword = cipher.EncodeToBase64String("secret", LoginKey, iv),
                EncryptTimestamp = cipher.EncodeToBase64String(clientTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"), LoginKey, iv),
                IV = iv,
                ClientTimeUTC = new WSDateTime(clientTimeUtc),
                ClientGuid = new WSGuid(Guid.NewGuid()),
                ClientName = "phone",
                ClientType = WSClientType.CabinetW10Mobile,
            };
        }

        // Job 2: version and is_connectable answer without a session; version is cached.
        [Fact]
        public void VersionAndConnectivityAnswerWithTheirCacheHeaders()
        {
            var api = new Api();
            // Send returns the raw response so its headers can be read; Get returns the decoded
            // body.
            var response = api.Send(HttpMethod.Get, "api/server/version");
            // Version answers may be cached for 300 seconds.
            Assert.Equal(TimeSpan.FromSeconds(300), response.Headers.CacheControl.MaxAge);
            var version = api.Get<WSVersionResult>("api/server/version");
            Assert.True(version.Success);
            Assert.Equal("1.8.0", version.CurrentVersion);

            // The account route's is_connectable sends no-cache, and the server route's
            // is_connectable must also answer with success.
            var ping = api.Send(HttpMethod.Get, "api/account/is_connectable");
            Assert.True(ping.Headers.CacheControl.NoCache);
            Assert.True(api.Get<WSResult>("api/server/is_connectable").Success);
        }

        // Job 1: a well-formed login reaches the licence check, which refuses.
        [Fact]
        public void LoginAnswersWithTheLicenceRefusal()
        {
            using (Api.Database())
            {
                var result = new Api().Post<WSServerResultV11>("api/account/v1.2/login", Login(DateTime.UtcNow));

                Assert.False(result.Success);
                Assert.Equal(WSRetCode.Failed_NotActivate, result.RetCode);
                // Even a refused login returns a non-empty server GUID.
                Assert.False(WSGuid.IsNullOrEmpty(result.ServerGuid));
            }
        }

        [Fact]
        public void LoginsWithBadParametersOrOldVersionsAreRejected()
        {
            using (Api.Database())
            {
                var api = new Api();
                var noClient = Login(DateTime.UtcNow);
                // Only ClientGuid is removed, so InvalidInputParameter comes from that field
                // alone.
                noClient.ClientGuid = null;
                Assert.Equal(WSRetCode.InvalidInputParameter, api.Post<WSServerResultV11>("api/account/v1.2/login", noClient).RetCode);
                // A client timestamp three hours old is refused with Failed_EncryptTimestamp
                // although everything else matches the valid login.
                Assert.Equal(WSRetCode.Failed_EncryptTimestamp, api.Post<WSServerResultV11>("api/account/v1.2/login", Login(DateTime.UtcNow.AddHours(-3))).RetCode);
                // The same valid body on the v1.1 and v9 routes gets a plain Failed, so only v1.2
                // reaches the licence check.
                Assert.Equal(WSRetCode.Failed, api.Post<WSServerResultV11>("api/account/v1.1/login", Login(DateTime.UtcNow)).RetCode);
                Assert.Equal(WSRetCode.Failed, api.Post<WSServerResultV11>("api/account/v9/login", Login(DateTime.UtcNow)).RetCode);
            }
        }

        // Jobs 1 and 2 behind the licence check: account info, server settings, logout.
        [Fact]
        public void SignedInClientReadsAccountAndServerInfoThenLogsOut()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                Assert.True(api.Get<WSAccountInfoResult>("api/account/info").Success);
                Assert.True(api.Get<WSGlobalSettingResult>("api/server/global_settings").Success);
                Assert.True(api.Get<WSCustomFieldSettingResult>("api/server/custom_fields_setting").Success);
                Assert.True(api.Get<WSModifiedTimeResult>("api/server/global_last_modified_time").Success);
                Assert.False(WSGuid.IsNullOrEmpty(api.Get<WSGuidResult>("api/server/guid").Guid));

                Assert.True(api.Get<WSResult>("api/account/logout").Success);
                // After logout the same client's key is refused with 403 Forbidden.
                Assert.Equal(HttpStatusCode.Forbidden, api.Send(HttpMethod.Get, "api/account/info").StatusCode);
            }
        }

        // A client record per account and device (WSAccountCore.UpdateClientInfo, which no route calls).
        [Fact]
        public void ClientRecordsOfSeveralDevicesAreKept()
        {
            using (Api.Database())
            {
                Guid admin, other;
                // A second account is saved in its own context, and its Guid is read only after
                // SaveChanges, before WSAccountCore runs.
                using (var db = new WCCDbContext())
                {
                    admin = new AccountRepository(db).GetAdmin().Guid;
                    var account = new Account("carol", "secret1");
                    db.AccountSet.Add(account);
                    db.SaveChanges();
                    other = account.Guid;
                }
                Guid phone = Guid.NewGuid(), tablet = Guid.NewGuid();
                var core = new WSAccountCore();
                // The admin uses two devices and the other account reuses the admin's phone GUID,
                // so the same device under two accounts must give separate records.
                foreach (var pair in new[] { Tuple.Create(admin, phone), Tuple.Create(admin, tablet), Tuple.Create(other, phone) })
                {
                    Assert.True(core.UpdateClientInfo(pair.Item1, new WSUpdateClientInfoRequest { ClientGuid = new WSGuid(pair.Item2), DeviceName = "device", ApplicationName = "app" }));
                }
                using (var db = new WCCDbContext())
                {
                    // Select keeps the array's order, so { 2, 1 } means two records for the admin
                    // and one for the other account.
                    Assert.Equal(new[] { 2, 1 }, new[] { admin, other }.Select(a => db.AccountClientInfoSet.Count(c => c.AccountGuid == a)));
                }
            }
        }

        [Fact]
        public void UnknownTokenIsForbidden()
        {
            using (Api.Database())
            {
                // A key the server never issued is refused with 403, as a logged-out key is.
                var response = Api.WithKey("unknown-key").Send(HttpMethod.Get, "api/account/info");
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            }
        }
    }
}
