// Stand-in for Silverlight's System.Windows.Browser: the bridge to the page that holds the plug-in.
using SilverlightHost;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlDocument Document { get; } = new HtmlDocument();
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static void RegisterScriptableObject(string scriptKey, object instance) => Plugin.Current.Scriptable[scriptKey] = instance;
    }

    public sealed class HtmlDocument
    {
        public Uri DocumentUri => Plugin.Current.DocumentUri;
    }

    public sealed class HtmlWindow
    {
        /// <summary>Calls a script function of the page; one the page lacks fails, as in a browser.</summary>
        public object Invoke(string name, params object[] args) =>
            Plugin.Current.Functions.TryGetValue(name, out var function) ? function(args)
                : throw new InvalidOperationException("The page has no script function " + name);

        /// <summary>The plain page shows the script's text as its error.</summary>
        public object Eval(string code)
        {
            Plugin.Current.Errors.Add(code);
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    public static class HttpUtility
    {
        public static string UrlEncode(string s) => System.Web.HttpUtility.UrlEncode(s);
    }
}
