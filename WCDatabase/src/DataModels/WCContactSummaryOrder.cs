/*
 * Sort key and direction for a contact summary list: OrderBy names the field and Desc reverses the
 * order.
 */
namespace WCDatabase.DataModels
{
    public class WCContactSummaryOrder
    {
        public WCContactSummaryFieldType OrderBy { get; set; }
        public bool Desc { get; set; }
    }
}
