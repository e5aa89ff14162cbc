// Stand-in for Swashbuckle 4's document generator (package not served): answers the Swagger 1.2
// resource listing and API declarations, made from Web API's own ApiExplorer and the XML comments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    internal class SwaggerSpecHandler : HttpMessageHandler
    {
        private const string SwaggerVersion = "1.2";

        private ApiExplorer _apiExplorer;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Of the configuration, only grouping, version, info and the XML comment paths are
            // read here; operation and model filters set in Swashbuckle's configuration are not
            // applied.
            var config = SwaggerSpecConfig.StaticInstance;
            if (_apiExplorer == null)
                _apiExplorer = new MethodsOnceApiExplorer(request.GetConfiguration());
            var apiDescriptions = _apiExplorer.ApiDescriptions;
            var groups = apiDescriptions
                .Select(d => new { Group = config.GroupingStrategy(d), Desc = d })
                .Where(g => !string.IsNullOrEmpty(g.Group))
                .GroupBy(g => g.Group, g => g.Desc)
                .OrderBy(g => g.Key)
                .ToList();

            object resourceName;
            request.GetRouteData().Values.TryGetValue("resourceName", out resourceName);

            JObject doc;
            if (resourceName == null)
            {
                doc = new JObject(
                    new JProperty("apiVersion", config.Version),
                    new JProperty("swaggerVersion", SwaggerVersion),
                    new JProperty("apis", new JArray(groups.Select(g => new JObject(new JProperty("path", "/" + g.Key))))),
                    new JProperty("info", JObject.FromObject(config.Info)));
            }
            else
            {
                var group = groups.FirstOrDefault(g => string.Equals(g.Key, (string)resourceName, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound));

                var root = new Uri(request.RequestUri, request.GetRequestContext().VirtualPathRoot ?? "/");
                doc = new DeclarationBuilder(new XmlComments(config.XmlCommentsPaths))
                    .Build(config.Version, root.ToString().TrimEnd('/'), group.Key, group);
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(doc.ToString(Formatting.Indented), Encoding.UTF8, "application/json")
            };
            return Task.FromResult(response);
        }
    }

    /// <summary>
    /// Web API's ApiExplorer, counting each HTTP method of an action once: an action marked both
    /// [HttpPost] and [POST(...)] names POST twice, which ApiExplorer would drop as ambiguous.
    /// </summary>
    internal class MethodsOnceApiExplorer : ApiExplorer
    {
        public MethodsOnceApiExplorer(HttpConfiguration configuration) : base(configuration) { }

        public override Collection<HttpMethod> GetHttpMethodsSupportedByAction(IHttpRoute route, HttpActionDescriptor actionDescriptor)
        {
            return new Collection<HttpMethod>(base.GetHttpMethodsSupportedByAction(route, actionDescriptor).Distinct().ToList());
        }
    }

    /// <summary>
    /// The member summaries of compiler XML documentation files, by member name ("M:...", "P:...").
    /// </summary>
    internal class XmlComments
    {
        private readonly Dictionary<string, XElement> _members = new Dictionary<string, XElement>();

        public XmlComments(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                foreach (var member in XDocument.Load(path).Descendants("member"))
                    _members[(string)member.Attribute("name")] = member;
            }
        }

        public XElement Method(MethodInfo method)
        {
            var name = "M:" + TypeName(method.DeclaringType) + "." + method.Name;
            var parameters = method.GetParameters();
            if (parameters.Length > 0)
                name += "(" + string.Join(",", parameters.Select(p => TypeName(p.ParameterType))) + ")";
            return Find(name);
        }

        public string Summary(XElement member)
        {
            return member == null ? null : Clean(member.Element("summary"));
        }

        public string Property(PropertyInfo property)
        {
            return Summary(Find("P:" + TypeName(property.DeclaringType) + "." + property.Name));
        }

        public static string Clean(XElement element)
        {
            return element == null ? null : string.Join(" ", element.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        private XElement Find(string name)
        {
            XElement member;
            return _members.TryGetValue(name, out member) ? member : null;
        }

        private static string TypeName(Type type)
        {
            if (!type.IsGenericType)
                return type.FullName.Replace('+', '.');
            var name = type.GetGenericTypeDefinition().FullName;
            name = name.Substring(0, name.IndexOf('`')).Replace('+', '.');
            return name + "{" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "}";
        }
    }

    /// <summary>
    /// One API declaration: the operations of a group by path, and the models they use.
    /// </summary>
    internal class DeclarationBuilder
    {
        private readonly XmlComments _comments;
        private readonly JObject _models = new JObject();

        public DeclarationBuilder(XmlComments comments)
        {
            _comments = comments;
        }

        public JObject Build(string version, string basePath, string resourceName, IEnumerable<ApiDescription> apis)
        {
            var paths = apis
                .GroupBy(d => "/" + d.RelativePath.Split('?')[0])
                .OrderBy(g => g.Key)
                .Select(g => new JObject(
                    new JProperty("path", g.Key),
                    new JProperty("operations", new JArray(g.Select(Operation)))));

            return new JObject(
                new JProperty("apiVersion", version),
                new JProperty("swaggerVersion", "1.2"),
                new JProperty("basePath", basePath),
                new JProperty("resourcePath", "/" + resourceName),
                new JProperty("apis", new JArray(paths)),
                new JProperty("models", _models));
        }

        private JObject Operation(ApiDescription api)
        {
            var action = api.ActionDescriptor;
            var method = action is ReflectedHttpActionDescriptor ? ((ReflectedHttpActionDescriptor)action).MethodInfo : null;
            var member = method == null ? null : _comments.Method(method);

            var operation = new JObject(
                new JProperty("method", api.HttpMethod.Method),
                new JProperty("nickname", action.ControllerDescriptor.ControllerName + "_" + action.ActionName),
                new JProperty("summary", _comments.Summary(member) ?? ""));

            var responseType = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
            if (responseType == null || typeof(HttpResponseMessage).IsAssignableFrom(responseType))
                operation.Add("type", "void");
            else
                AddType(operation, responseType);

            var parameters = new JArray();
            foreach (var p in api.ParameterDescriptions)
            {
                var param = new JObject(
                    new JProperty("paramType", p.Source == ApiParameterSource.FromBody ? "body"
                        : api.RelativePath.Contains("{" + p.Name + "}") ? "path" : "query"),
                    new JProperty("name", p.Name),
                    new JProperty("required", p.ParameterDescriptor == null || !p.ParameterDescriptor.IsOptional));
                if (p.ParameterDescriptor != null)
                    AddType(param, p.ParameterDescriptor.ParameterType);
                var doc = member == null ? null : member.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == p.Name);
                if (doc != null)
                    param["description"] = XmlComments.Clean(doc);
                parameters.Add(param);
            }
            operation.Add("parameters", parameters);

            if (member != null)
            {
                operation.Add("responseMessages", new JArray(member.Elements("response").Select(e => new JObject(
                    new JProperty("code", (int)e.Attribute("code")),
                    new JProperty("message", XmlComments.Clean(e))))));
            }
            return operation;
        }

        /// <summary>
        /// Sets "type" (and "format", "enum" or "items") of an operation, parameter or property.
        /// </summary>
        private void AddType(JObject target, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            string format;
            var primitive = Primitive(type, out format);
            if (primitive != null)
            {
                target.Add("type", primitive);
                if (format != null)
                    target.Add("format", format);
            }
            else if (type.IsEnum)
            {
                // Web API's JSON formatter writes enums as their numbers.
                target.Add("type", "integer");
                target.Add("format", "int32");
                target.Add("description", string.Join(", ", Enum.GetValues(type).Cast<object>().Select(v => Convert.ToInt64(v) + " " + v)));
            }
            else if (ItemType(type) != null)
            {
                target.Add("type", "array");
                var items = new JObject();
                var itemType = ItemType(type);
                if (Primitive(itemType, out format) != null || itemType.IsEnum)
                    AddType(items, itemType);
                else
                    items.Add("$ref", Model(itemType));
                target.Add("items", items);
            }
            else
            {
                target.Add("type", Model(type));
            }
        }

        private string Model(Type type)
        {
            var id = type.Name;
            if (_models[id] != null)
                return id;

            var properties = new JObject();
            var model = new JObject(new JProperty("id", id), new JProperty("properties", properties));
            _models[id] = model;
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var schema = new JObject();
                AddType(schema, prop.PropertyType);
                if (schema["type"] != null && _models[(string)schema["type"]] != null)
                {
                    schema.Remove("type");
                    schema.Add("$ref", Model(prop.PropertyType));
                }
                var description = _comments.Property(prop);
                if (description != null)
                    schema["description"] = schema["description"] == null ? description : description + " (" + schema["description"] + ")";
                properties.Add(prop.Name, schema);
            }
            return id;
        }

        private static Type ItemType(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
                return null;
            if (type.IsArray)
                return type.GetElementType();
            var enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }

        private static string Primitive(Type type, out string format)
        {
            format = null;
            if (type == typeof(string)) return "string";
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) { format = "int32"; return "integer"; }
            if (type == typeof(long)) { format = "int64"; return "integer"; }
            if (type == typeof(float)) { format = "float"; return "number"; }
            if (type == typeof(double) || type == typeof(decimal)) { format = "double"; return "number"; }
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) { format = "date-time"; return "string"; }
            if (type == typeof(byte[])) { format = "byte"; return "string"; }
            if (type == typeof(Guid)) return "string";
            return null;
        }
    }
}
