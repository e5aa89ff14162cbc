/*
 * Checks the client API's token flow by posting requests through the test Client helper and
 * reading either the HTTP status or the RetCode of the JSON result. Each test opens a
 * Client.Database scope and stores a registration before it calls any endpoint. The Contacts
 * helper serves as the probe for whether a token still opens the data API. The tests cover a
 * token's lifetime and session binding, refused keys and parameters, the client clock window and
 * the 403 gate.
 */
using System;
using System.Net;
using System.Net.Http;
using DorsaNo.Models;
using Xunit;

namespace Tests.ClientApi
{
    /// <summary>Access tokens from the API keys of WCAccessApiKeys (job 1), behind the licence gate.</summary>
    [Collection("Database")]
    public class TokenTests
    {
        private static WSInfoListResult Contacts(Client client, WSToken token)
        {
            // Posts an info_list request with the token and the current UTC time; callers read
            // only Success or an InvalidToken RetCode from it.
            return client.Post<WSInfoListResult>("api/v1/data/info_list", new WSInfoListRequest
            {
                Type = WSInfoType.ContactInfoCollection, Token = token, ClientTimeUTC = new WSDateTime(DateTime.UtcNow), Count = 10
            });
        }

        [Fact]
        public void TokenOpensTheDataApiUntilReleased()
        {
            using (Client.Database())
            {
                // With Register(true), is_connectable answers OK, where the gate test's
                // Register(false) gets Forbidden.
                Client.Register(true);
                var client = new Client();
                Assert.Equal(HttpStatusCode.OK, client.Send(HttpMethod.Get, "api/v1/token/is_connectable").StatusCode);

                var token = client.Obtain();
                Assert.True(Contacts(client, token).Success);
                // the token holds for the session (cookie) it was obtained in only
                Assert.Equal(WSRetCode.InvalidToken, Contacts(new Client(), token).RetCode);

                // The release body is the token itself, and after it succeeds the token is refused
                // even in the session that obtained it.
                var released = client.Post<WSResult>("api/v1/token/release", token);
                Assert.True(released.Success);
                Assert.Equal(WSRetCode.InvalidToken, Contacts(client, token).RetCode);
            }
        }

        [Fact]
        public void KeysNotConfiguredOrNotDecryptableGetNoToken()
        {
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();

                var unknown = client.Post<WSTokenResult>("api/v1/token/obtain", Client.TokenRequest("key-3", DateTime.UtcNow));
                Assert.Equal(WSRetCode.InvalidApiKey, unknown.RetCode);
                Assert.Null(unknown.Token);

                // not encrypted at all
                var request = new WSTokenRequest { ApiKey = "key-1", ClientTimeUTC = new WSDateTime(DateTime.UtcNow) };
                // key-1 gets a token through Client.TokenRequest in the clock test, so this plain
                // request fails on its form, not on the key name.
                Assert.Equal(WSRetCode.InvalidApiKey, client.Post<WSTokenResult>("api/v1/token/obtain", request).RetCode);

                // An empty request fails earlier, with InvalidParameter rather than InvalidApiKey.
                Assert.Equal(WSRetCode.InvalidParameter, client.Post<WSTokenResult>("api/v1/token/obtain", new WSTokenRequest()).RetCode);
            }
        }

        [Fact]
        public void ClientClockOffByMoreThanTenMinutesIsRefused()
        {
            using (Client.Database())
            {
                Client.Register(true);
                var client = new Client();

                // Eleven minutes behind is refused and nine minutes ahead is accepted, so the two
                // requests bracket the limit from both sides.
                var late = client.Post<WSTokenResult>("api/v1/token/obtain", Client.TokenRequest("key-1", DateTime.UtcNow.AddMinutes(-11)));
                Assert.Equal(WSRetCode.InvalidClientTime, late.RetCode);
                Assert.True(client.Post<WSTokenResult>("api/v1/token/obtain", Client.TokenRequest("key-1", DateTime.UtcNow.AddMinutes(9))).Success);

                var token = client.Obtain();
                // The same clock check applies to data requests that carry a valid token.
                var request = new WSInfoListRequest { Token = token, ClientTimeUTC = new WSDateTime(DateTime.UtcNow.AddMinutes(11)), Count = 1 };
                Assert.Equal(WSRetCode.InvalidClientTime, client.Post<WSInfoListResult>("api/v1/data/info_list", request).RetCode);
            }
        }

        [Fact]
        public void EveryEndpointAnswers403UnlessTheRegistrationEnablesTheClientApi()
        {
            using (Client.Database())
            {
                var client = new Client();
                string[] posts = { "api/v1/token/obtain", "api/v1/token/release", "api/v1/data/info_list", "api/v1/data/contact", "api/v1/data/contact_vcard", "api/v1/data/image" };

                // no registration stored yet, then one without the client API
                foreach (var enabled in new bool?[] { null, false })
                {
                    // On the first pass nothing has been registered in this scope and
                    // ForgetGateAnswer is called; on the second, Register(false) stores a
                    // registration without the client API.
                    if (enabled.HasValue)
                        Client.Register(enabled.Value);
                    else
                        Client.ForgetGateAnswer();
                    Assert.Equal(HttpStatusCode.Forbidden, client.Send(HttpMethod.Get, "api/v1/token/is_connectable").StatusCode);
                    foreach (var path in posts)
                        Assert.Equal(HttpStatusCode.Forbidden, client.Send(HttpMethod.Post, path, new WSToken("x")).StatusCode);
                }
            }
        }
    }
}
