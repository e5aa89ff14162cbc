// Stand-in for Microsoft.Owin.Hosting's StartOptions (not served): the URLs the self-host listens on.
using System.Collections.Generic;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
            this.Urls = new List<string>();
        }

        public IList<string> Urls { get; private set; }
    }
}
