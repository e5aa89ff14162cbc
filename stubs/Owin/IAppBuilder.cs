// Stand-in for the Owin package's Owin.IAppBuilder (not served): the builder a Startup class
// configures; it holds what the Use* extensions register, under keys of their own.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();

        public IDictionary<string, object> Properties
        {
            get { return _properties; }
        }
    }
}
