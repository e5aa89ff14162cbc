using System.Web;
using System.Web.Mvc;
using MarkdownDeep;

namespace BranoVik.Web
{
    /// <summary>
    /// Turns Markdown text into HTML for page views. The same conversion is offered as a plain
    /// static call and as an extension on HtmlHelper.
    /// </summary>
    public static class MarkdownHelper
    {
        /// <summary>
        /// Transforms a Markdown string to HTML.
        /// </summary>
        public static IHtmlString Markdown(string text)
        {
            var markdown = new Markdown();
            var transformed = markdown.Transform(text);
            // Wrapping the output as MvcHtmlString makes Razor write this HTML as it is, without
            // encoding it a second time.
            return new MvcHtmlString(transformed);
        }

        /// <summary>
        /// Transforms a Markdown string to HTML.
        /// </summary>
        public static IHtmlString Markdown(this HtmlHelper helper, string text)
        {
            return Markdown(text);
        }
    }
}
