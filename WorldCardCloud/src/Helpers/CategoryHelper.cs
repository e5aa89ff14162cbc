/*
 * Builds an HTML snippet that shows a category name inside four nested divs styled for horizontal
 * scrolling, and returns the markup as a string.
 */
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace WorldCardCloud.Helpers
{
    public static class CategoryHelper
    {
        /// <summary>
        /// Display category with horizontal scrolling
        /// </summary>
        public static string DisplayCategory(this HtmlHelper helper, string categoryName )
        {
            var containerDiv = new TagBuilder("div");
            var outerDiv = new TagBuilder("div");
            var innerDiv = new TagBuilder("div");
            var catalogDiv = new TagBuilder("div");

            // SetInnerText HTML-encodes the name, and white-space: pre keeps its spaces and line
            // breaks and stops wrapping, so a long name overflows sideways.
            catalogDiv.SetInnerText(categoryName);
            catalogDiv.AddCssClass("wcc-category-content");
            catalogDiv.MergeAttribute("style", "white-space: pre;");

            innerDiv.AddCssClass("wcc-category-inner");
            innerDiv.InnerHtml = catalogDiv.ToString();
            outerDiv.AddCssClass("wcc-category-outer");
            outerDiv.InnerHtml = innerDiv.ToString();

            containerDiv.AddCssClass("wcc-category-container");
            containerDiv.AddCssClass("wcc-category-space");

            // The nesting runs outward as content, inner, outer, then container.
            containerDiv.InnerHtml = outerDiv.ToString();

            return MvcHtmlString.Create(containerDiv.ToString()).ToHtmlString();
        }
    }
}
