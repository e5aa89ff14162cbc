// Stand-in for MarkdownDeep.NET's MarkdownDeep.Markdown (package not served): only the members the
// project calls, handing the Markdown-to-HTML conversion on to Markdig.
namespace MarkdownDeep
{
    public class Markdown
    {
        /// <summary>
        /// Converts Markdown text to HTML.
        /// </summary>
        public string Transform(string str)
        {
            return Markdig.Markdown.ToHtml(str ?? string.Empty);
        }
    }
}
