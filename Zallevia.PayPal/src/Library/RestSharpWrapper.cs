/*
 * Builds the two kinds of outgoing gateway calls on top of the shared utility RestSharpCall.
 * GetToken makes the client-credentials token request with a Basic header from EncodeBase64.
 * MakeRestSharpCall then uses the oAuthResponse that GetToken returns to authorize each later JSON
 * call.
 */
using Zallevia.Integrations.Utilities;
using Zallevia.PayPal.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;

namespace Zallevia.PayPal.Library
{
    internal class RestSharpWrapper
    {
        /// <summary>
        /// Returns the parsed token on a successful response and null on any other. Callers must
        /// check for null before passing the result to MakeRestSharpCall, which reads its fields
        /// directly.
        /// </summary>
        public static oAuthResponse GetToken(Method method, RestClient Client, string URL, string password, string clientId)
        {
            // format of access token request
            //Authorization: Basic <base64 of clientId:secret>
            //Content-Type: application/x-www-form-urlencoded
            //grant_type = client_credentials
            Dictionary<string, string> customHeaders = new Dictionary<string, string>();
            Dictionary<string, string> fields = new Dictionary<string, string>();

            customHeaders.Add("Content-Type", "application/x-www-form-urlencoded");
            // The client id and secret are joined with a colon before encoding, for example
            // "ab:cd" becomes "Basic YWI6Y2Q=".
            customHeaders.Add("Authorization", "Basic " + EncodeBase64(clientId + ":" + password));
            fields.Add("grant_type", "client_credentials");
            fields.Add("ignoreCache", "true");
            fields.Add("return_authn_schemes", "true");
            fields.Add("return_client_metadata", "true");
            fields.Add("return_unconsented_scopes", "true");

            // There is no object body; the fields go in as the form parameters.
            var (request, response) = Zallevia.Integrations.Utilities.RestSharpWrapper.RestSharpCall(method, Client, URL, null, fields, customHeaders);

            if (response.IsSuccessful)
            {
                return JsonConvert.DeserializeObject<oAuthResponse>(response.Content);
            }

            return null;

        } // GetToken function

        public static string EncodeBase64(string value)
        {
            // Encodes the text as UTF-8 bytes before converting to Base64, so non-ASCII characters
            // in a secret still encode the same way.
            var valueBytes = System.Text.Encoding.UTF8.GetBytes(value);
            return Convert.ToBase64String(valueBytes);
        } // EncodeBase64 function

        public static (RestRequest, RestResponse) MakeRestSharpCall(Method method, RestClient Client, string URL, object myObject, Dictionary<string, string> myParams, oAuthResponse oAuth)
        {
            Dictionary<string, string> hdrs = new Dictionary<string, string>();
            hdrs.Add("content-type", "application/json");
            hdrs.Add("Prefer", "return=representation");
            // Joins token_type and access_token with a space, so a token_type of Bearer and a
            // token X give "Bearer X".
            hdrs.Add("Authorization", oAuth.token_type + " " + oAuth.access_token);
            // A fresh GUID is created on every call, so no two calls made through this method
            // share a request id.
            hdrs.Add("PayPal-Request-Id", Guid.NewGuid().ToString());

            return Zallevia.Integrations.Utilities.RestSharpWrapper.RestSharpCall(method, Client, URL, myObject, myParams, hdrs);
        }
    }
}
