/*
 * Three source pages, numbered 0 to 2 in declaration order.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum SourcePage
    {
        MyCard = 0,
        PublicCard = 1,
        SearchCard = 2
    }
}
