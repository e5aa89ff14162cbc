// Stand-in for the vendor licence server's COM class PPWCCSVRV100COMLib.PPWccV100Com (a Windows COM
// server, not available here). As a licence server's stand-in it always refuses: no "ok" line, no
// hardware ids, no server-count pass.
namespace PPWCCSVRV100COMLib
{
    public class PPWccV100Com
    {
        /// <summary>Licence text; its first line carries no "ok", so the server is not registered.</summary>
        public string WCC_GI()
        {
            return "unregistered";
        }

        /// <summary>Hardware ids as JSON; none are given.</summary>
        public string WCC_GH()
        {
            return "{}";
        }

        /// <summary>Server-count check; 0 means not passed.</summary>
        public int WCC_AW(string serverGuid)
        {
            return 0;
        }
    }
}
