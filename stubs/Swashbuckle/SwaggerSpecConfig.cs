// Stand-in for Swashbuckle 4's Swashbuckle.Application.SwaggerSpecConfig (package not served): the
// settings the Swagger documents are made with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public class SwaggerSpecConfig
    {
        internal static readonly SwaggerSpecConfig StaticInstance = new SwaggerSpecConfig();

        internal Info Info { get; private set; }
        internal string Version { get; private set; }
        internal Func<ApiDescription, string> GroupingStrategy { get; private set; }
        internal List<string> XmlCommentsPaths { get; private set; }

        public SwaggerSpecConfig()
        {
            Info = new Info();
            Version = "1.0";
            GroupingStrategy = apiDesc => apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName;
            XmlCommentsPaths = new List<string>();
        }

        public static void Customize(Action<SwaggerSpecConfig> customize)
        {
            customize(StaticInstance);
        }

        public SwaggerSpecConfig ApiInfo(Info info)
        {
            Info = info;
            return this;
        }

        public SwaggerSpecConfig ApiVersion(string version)
        {
            Version = version;
            return this;
        }

        /// <summary>
        /// Each action goes to the declaration its group name names; actions in group "" are left out.
        /// </summary>
        public SwaggerSpecConfig GroupDeclarationsBy(Func<ApiDescription, string> strategy)
        {
            GroupingStrategy = strategy;
            return this;
        }

        /// <summary>
        /// A compiler's XML documentation file; its summaries describe the operations, parameters
        /// and model properties. The file is read when a document is asked for.
        /// </summary>
        public SwaggerSpecConfig IncludeXmlComments(string xmlCommentsPath)
        {
            XmlCommentsPaths.Add(xmlCommentsPath.Replace('\\', Path.DirectorySeparatorChar));
            return this;
        }
    }
}
