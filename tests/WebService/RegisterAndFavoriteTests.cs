/*
 * Tests the server registration and favourite tree-link endpoints through the test client, each
 * inside an Api.Database() scope that is disposed when the test ends. Registration builds an
 * encoded registration and check code, and takes the hash as a function so a test can send a wrong
 * one. The registration test reads the server GUID from the database first, then posts a bad hash,
 * a foreign GUID and finally a valid registration before querying it back. The favourite test
 * builds a two-level category tree with helpers from CategoryAndContactTests and links only its
 * top.
 */
using System;
using System.Linq;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCWebService.Models.Base;
using WCWebService.Models.Category;
using WCWebService.Models.Server;
using WSRegisterModel;
using Xunit;

namespace Tests.WebService
{
    /// <summary>
    /// xUnit does not run tests of one named collection in parallel, so these tests never overlap
    /// with the other "Database" tests.
    /// </summary>
    [Collection("Database")]
    public class RegisterAndFavoriteTests
    {
        /// <summary>
        /// The sha function receives the registration object and its result becomes the check
        /// code's SHA, so r =&gt; "0" gives a mismatching hash and AESHelper.GetSHA a matching one;
        /// both parts are encoded with AESHelper.EncodeTo.
        /// </summary>
        private static WSRegister Registration(Guid serverGuid, string name, Func<WSServerRegisteration, string> sha)
        {
            var reg = new WSServerRegisteration { Guid = serverGuid, Name = name, IsEnabled = true, AccountLimit = 5, CreatedTimeUTC = DateTime.UtcNow, ModifiedTimeUTC = DateTime.UtcNow };
            var check = new WSCheckCode { SHA = sha(reg), Timestamp = DateTime.UtcNow };
            return new WSRegister { Info = AESHelper.EncodeTo(reg), CheckCode = AESHelper.EncodeTo(check) };
        }

        // Job 2 (register / query_register_info): a registration is checked against its hash and
        // the server's GUID, stored, and answered back encoded as a query.
        [Fact]
        public void RegistrationIsCheckedStoredAndQueried()
        {
            using (Api.Database())
            {
                Guid serverGuid;
                using (var db = new WCCDbContext()) serverGuid = new DbInfoRepository(db).DBServerGuid;
                var api = new Api();
                // With nothing registered yet in this scope, the query reports failure.
                Assert.False(api.Post<WSRegisterResult>("api/server/query_register_info", null).Success);

                // The GUID here is correct, so only the hash can cause this refusal; the next post
                // has a correct hash but a foreign GUID.
                var tampered = api.Post<WSRegisterResult>("api/server/register", Registration(serverGuid, "Acme", r => "0"));
                Assert.Equal("Failed to pass SHA checking.", tampered.Desc);
                var otherServer = api.Post<WSRegisterResult>("api/server/register", Registration(Guid.NewGuid(), "Acme", AESHelper.GetSHA));
                Assert.Equal("Invalid server guid.", otherServer.Desc);

                // Only this third post is valid, so the later query must return "Acme" from it and
                // not from either refused attempt.
                var stored = api.Post<WSRegisterResult>("api/server/register", Registration(serverGuid, "Acme", AESHelper.GetSHA));
                Assert.True(stored.Success, stored.Desc);
                var query = api.Post<WSRegisterResult>("api/server/query_register_info", null);
                Assert.Equal("Acme", AESHelper.DecodeFrom<WSServerRegisteration>(query.RegInfo.Info).Name);
                // The request's check code never set Query, so a true flag shows the answer
                // carries a check code built for the query.
                Assert.True(AESHelper.DecodeFrom<WSCheckCode>(query.RegInfo.CheckCode).Query);
            }
        }

        // Job 10: favourite links are made to a category and the ones under it.
        [Fact]
        public void FavoriteTreeLinksAreCreated()
        {
            using (Api.Database())
            {
                var api = Api.Admin();
                var parent = CategoryAndContactTests.TopCategory(api, "Suppliers");
                CategoryAndContactTests.CreateCategory(api, parent, "Local");

                // Only the parent GUID is sent, yet both "Suppliers" and "Local" are expected
                // among the favourites, so the link covers the category's descendants.
                var result = api.Post<WSMultiResult>("api/favorite/create_tree_link", new WSMultiGuidRequest { GuidList = new[] { parent } });
                Assert.True(result.Success, result.Desc);
                var favorites = api.Get<WSCategoryListResult>("api/category/list?type=CATE_TYPE_FAVORITE");
                Assert.Contains(favorites.Categories, c => c.Name == "Suppliers");
                Assert.Contains(favorites.Categories, c => c.Name == "Local");

                // A request with no GuidList set is refused with InvalidClientData.
                Assert.Equal(WCWebService.Models.WSRetCode.InvalidClientData, api.Post<WSMultiResult>("api/favorite/create_tree_link", new WSMultiGuidRequest()).RetCode);
            }
        }
    }
}
