/*
 * Two tree node kinds, numbered 100 for accounts and 101 for groups.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum DynaTreeNodeType
    {
        ACCOUNT_NODE = 100,
        GROUP_NODE = 101
    }
}
