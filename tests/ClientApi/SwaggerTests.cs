/*
 * Checks the Swagger description the in-memory server gives for the client API. First the XML
 * comment files are copied into App_Data beside the test binaries, where SwaggerConfig looks for
 * them. Then the test reads the resource listing and the TokenApi declaration and checks paths,
 * methods, summaries taken from the XML comments, parameter types, model descriptions and response
 * codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ClientApi
{
    /// <summary>The Swagger description of SwaggerConfig (job 3).</summary>
    public class SwaggerTests
    {
        [Fact]
        public void DescribesTheClientApiControllersWithTheirXmlComments()
        {
            // SwaggerConfig reads both XML comment files from App_Data, where the host keeps them
            var appData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            // CreateDirectory does nothing if App_Data already exists, and overwriting lets the
            // test run again.
            Directory.CreateDirectory(appData);
            foreach (var name in new[] { "DorsaNo.xml", "DorsaNoModels.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(appData, name), true);
            var client = new Client();

            var listing = JObject.Parse(client.Send(HttpMethod.Get, "swagger/api-docs").Content.ReadAsStringAsync().Result);
            Assert.Equal("WebAPI", (string)listing["info"]["title"]);
            Assert.Equal("1.0.0", (string)listing["apiVersion"]);
            // Exactly two resources are listed, in this order.
            Assert.Equal(new[] { "/DataApi", "/TokenApi" }, listing["apis"].Select(a => (string)a["path"]));

            var token = JObject.Parse(client.Send(HttpMethod.Get, "swagger/api-docs/TokenApi").Content.ReadAsStringAsync().Result);
            var obtain = token["apis"].Single(a => (string)a["path"] == "/api/v1/token/obtain")["operations"].Single();
            Assert.Equal("POST", (string)obtain["method"]);
            // The summary comes from the XML comment on the obtain method.
            Assert.StartsWith("Use ApiKey to obtain a Token", (string)obtain["summary"]);
            Assert.Equal("WSTokenRequest", (string)obtain["parameters"].Single()["type"]);
            // A description on a WSTokenRequest property shows the models' XML comments are read
            // as well.
            Assert.NotNull(token["models"]["WSTokenRequest"]["properties"]["ClientTimeUTC"]["description"]);
            var connectable = token["apis"].Single(a => (string)a["path"] == "/api/v1/token/is_connectable")["operations"].Single();
            // The is_connectable operation lists responses 200 and 403, in that order.
            Assert.Equal(new[] { 200, 403 }, connectable["responseMessages"].Select(m => (int)m["code"]));
        }
    }
}
