namespace WCUtilSDK.Web
{
    /// <summary>
    /// A typed key/value session; the web site keeps its values in the ASP.NET session.
    /// </summary>
    public abstract class BaseSession
    {
        public abstract void Set<T>(string key, T value);

        public abstract T Get<T>(string key);
    }
}
