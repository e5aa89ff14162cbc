/*
 * Node for a dynatree tree whose nodes sort by title through CompareTo, so List.Sort orders
 * sibling nodes by title.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public class DynaTreeNodeViewModel : IComparable<DynaTreeNodeViewModel>
    {
        public string title;
        public Guid key;
        public bool isLazy;
        public bool isGroupManager;
        public DynaTreeNodeType nodeType;
        public string description;
        public bool isAcctAbnormal;
        public List<DynaTreeNodeViewModel> children;

        public DynaTreeNodeViewModel() { this.children = new List<DynaTreeNodeViewModel>(); }

        /// <summary>
        /// Uses culture-sensitive String.Compare, where a null title sorts before any other title;
        /// other itself must not be null.
        /// </summary>
        public int CompareTo(DynaTreeNodeViewModel other)
        {
            return String.Compare(this.title, other.title);
        }
    }
}
