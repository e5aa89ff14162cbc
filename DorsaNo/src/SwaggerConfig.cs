/*
 * Sets up Swashbuckle Swagger documentation on the global Web API configuration. It sets the title
 * and version, groups operations by controller, and loads the XML doc files found in App_Data.
 */
using System.Web.Http;
using Swashbuckle.Application;
using Swashbuckle.Swagger;
using System.Web.Http.Description;
using System.Collections.Generic;
using System;

namespace DorsaNo
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            Swashbuckle.Bootstrapper.Init(GlobalConfiguration.Configuration);
            SwaggerSpecConfig.Customize(c =>
            {
                //Swagger settings
                var info = new Info { Title = "WebAPI" };
                c.ApiInfo(info);
                c.ApiVersion("1.0.0");

                //group with clientAPI flag only
                c.GroupDeclarationsBy(apiDesc =>
                {
                    // Controllers marked with ClientApi are grouped under their controller name.
                    // All other controllers share a single group whose name is an empty string.
                    var hasClientApiFlag = apiDesc.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<ClientApiAttribute>().Count > 0;
                    if (!hasClientApiFlag)
                    {
                        return "";
                    }

                    return apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName;
                });

                var xmlCommentsPathArray = GetXmlCommentsPath();
                foreach (var path in xmlCommentsPathArray)
                {
                    c.IncludeXmlComments(path);
                }
            });
        }

        private static List<string> GetXmlCommentsPath()
        {
            var r = new List<string>();

            var b = AppDomain.CurrentDomain.BaseDirectory;
            // Each path is built by appending to the application base directory with a backslash.
            // For example, a base of C:\site\ gives C:\site\\App_Data\DorsaNo.xml.
            r.Add(string.Format("{0}\\App_Data\\DorsaNo.xml", b));
            r.Add(string.Format("{0}\\App_Data\\DorsaNoModels.xml", b));

            return r;
        }
    }
}
