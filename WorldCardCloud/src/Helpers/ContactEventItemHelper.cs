/*
 * Renders one contact event as an HTML summary card: a top row with the creation time and image
 * and attachment icons, a divider, and a bottom row with the event text. Child tags are rendered
 * to strings from the inside out and concatenated into each parent's InnerHtml, so the order of
 * the concatenations sets the visual order.
 */
using System;
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Helpers
{
    public static class ContactEventItemHelper
    {
        /// <summary>
        /// Display event item for contact panel
        /// </summary>
        public static string EventBriefItem(this HtmlHelper helper, ContactEventFieldViewModel eventInfo)
        {
            if (eventInfo == null)
            {
                throw new NullReferenceException("unexpected eventInfo null");
            }

            var containerDiv = new TagBuilder("div");
            var outerDiv = new TagBuilder("div");
            var topDiv = new TagBuilder("div");
            var dividerDiv = new TagBuilder("div");
            var bottomDiv = new TagBuilder("div");

            var createTime = new TagBuilder("span");
            var hasImage = new TagBuilder("span");
            var hasFile = new TagBuilder("span");
            var briefContent = new TagBuilder("span");

            createTime.AddCssClass("eventBriefCreateTimeText");
            // The label reads as creation time; the UTC timestamp is converted with the server
            // machine's local time zone and default format, not the viewer's.
            createTime.InnerHtml = string.Format("建立時間: {0}", eventInfo.CreateTimeUTC.ToLocalTime().ToString());

            hasImage.AddCssClass("eventBriefHasImage");
            hasImage.AddCssClass("wcc-icon");
            // Both icons share the same base classes, with suffix N when the event has images and
            // G when it has none; the attachment icon below follows the same rule.
            if (eventInfo.HasImage)
            {
                hasImage.AddCssClass("wcc-icon-event-hasimage-N");
            }
            else
            {
                hasImage.AddCssClass("wcc-icon-event-hasimage-G");
            }

            hasFile.AddCssClass("eventBriefHasAttach");
            hasFile.AddCssClass("wcc-icon");
            if (eventInfo.HasAttachment)
            {
                hasFile.AddCssClass("wcc-icon-event-hasattach-N");
            }
            else
            {
                hasFile.AddCssClass("wcc-icon-event-hasattach-G");
            }

            topDiv.AddCssClass("eventBriefItemTop");
            topDiv.InnerHtml = createTime.ToString() + hasImage.ToString() + hasFile.ToString();

            briefContent.AddCssClass("eventBriefContent");
            // The text appears both as encoded content and as a title attribute, so the full text
            // can still show on hover.
            briefContent.SetInnerText(eventInfo.TextContent);
            briefContent.MergeAttribute("title", eventInfo.TextContent);

            bottomDiv.AddCssClass("eventBriefItemBottom");
            bottomDiv.InnerHtml = briefContent.ToString();

            dividerDiv.AddCssClass("eventBriefItemDivider");

            outerDiv.AddCssClass("eventBriefItemWrap");
            outerDiv.InnerHtml = topDiv.ToString() + dividerDiv.ToString() + bottomDiv.ToString();

            containerDiv.AddCssClass("eventBriefItem");
            containerDiv.InnerHtml = outerDiv.ToString();

            return MvcHtmlString.Create(containerDiv.ToString()).ToHtmlString();
        }
        
    }
}
