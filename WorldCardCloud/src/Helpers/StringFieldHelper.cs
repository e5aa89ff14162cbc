/*
 * Renders a read-only, labelled text box as an HTML fragment in the wcc-field layout, called from
 * views as an HtmlHelper extension.
 */
using System.Web;
using System.Web.Mvc;

namespace WorldCardCloud.Helpers
{
    public static class StringFieldHelper
    {   
        public static MvcHtmlString DisplayStringField(this HtmlHelper helper, string label, string text)
        {
            // Both values are HTML-encoded before insertion, so markup or quotes in them cannot
            // break the span or the value attribute. MvcHtmlString stops Razor from encoding the
            // result again.
            return MvcHtmlString.Create(
            string.Format(@"
                <div class='wcc-field'>
                    <div class='editFieldRow'>
                        <div class='labelCell ui-state-default ui-corner-all'>
                            <span>{0}</span>
                        </div>
                        <div class='editCell'>
                            <div class='editSet'>
                                <div class='editDiv'>
                                    <input disabled='disabled' type='text' value='{1}' />
                                </div>
                            </div>
                        </div>
                    </div>
                </div>", HttpUtility.HtmlEncode(label), HttpUtility.HtmlEncode(text)));
        }

    }
}
