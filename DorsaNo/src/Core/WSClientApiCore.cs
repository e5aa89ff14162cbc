/*
 * Issues and releases access tokens for the token API. AskToken checks that the client's UTC time
 * lies within the server's window and decrypts the API key using that same time. It then compares
 * the decrypted key with the configured keys, and only then encodes a new token into the result.
 * Each failed step sets a code on the result and returns early. ReleaseToken decodes the token
 * value it receives and releases that token.
 */
using System;
using DorsaNo.Models;
using log4net;
using System.Reflection;
using DorsaNo.Helpers;
using WCDatabase.DataModels;

namespace DorsaNo.Core
{
    class WSClientApiCore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void AskToken(WSTokenRequest request, WSTokenResult result)
        {
            //find match key.
            //检查密钥是否正确
            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            string decryptedKey = null;
            try
            {
                // The client time is an input to decryption, so the time check must run first. A
                // decryption exception is logged and reported as InvalidApiKey instead of
                // propagating.
                decryptedKey = WSAESCipher.DecryptAPIKey(request.ApiKey, request.ClientTimeUTC);
               
            }
            catch (Exception ex)
            {
                log.Error(@"Failed to decrypt the apiKey.", ex);
                result.Fail(WSRetCode.InvalidApiKey, "Failed to decrypt the ApiKey.");
                return;
            }

            bool isValidApiKey = IsValidAPIKey(decryptedKey);
            if (!isValidApiKey)
            {
                log.Error(@"Invalid ApiKey request. It doesn't match the ApiKey in the web.config.");
                result.Fail(WSRetCode.InvalidApiKey, "No match ApiKey in the configuration file.");
                return;
            }

            //new token
            DMToken newToken = DMToken.NewToken(decryptedKey);
            // The token is created from the decrypted key, and the client receives only its
            // encoded string form.
            result.Token = new WSToken(DMToken.EncodeTo(newToken));

            result.OK("Success.");
        }

        public void ReleaseToken(WSToken token, WSResult result)
        {
            //look up the token...
            DMToken t =  DMToken.DecodeFrom(token.Value);
            // The token is decoded from the value the client sent; no API key or time check is
            // made before releasing it.
            DMToken.ReleaseToken(t);

            result.OK("Success.");
        }

        private bool IsValidAPIKey(string apiKey)
        {
            return ApiKeyConfig.IsValidApiKey(apiKey);
        }
    }
}
