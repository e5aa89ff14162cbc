/*
 * Node shape for a dynatree category tree: the lowercase property names are the ones the tree
 * widget reads, and each node nests its subcategories in children, so a whole tree is built by
 * adding nodes to their parents' lists before serialization.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public class CategoryNodeViewModel
    {
        public string key { get; set; } //Guid string
        public string title { get; set; }
        public bool activate { get; set; }
        public Int64 permission { get; set; } //UInt64 -> Int64 for dynatree ext-persist;
        public bool isExistUsualCategory { get; set; }
        public bool isExistFavoriteCategory { get; set; }
        public bool isMyRoot { get; set; }
        public string MyRootGuid { get; set; }
        public bool isAllNode { get; set; } // __all and __unfiled node
        public bool isMyRootExist { get; set; }
        public bool select { get; set; }
        public bool expand { get; set; }

        public List<CategoryNodeViewModel> children { get; set; }
        public string path { get; set; }

        /// <summary>
        /// Starts children as an empty list so leaf nodes serialize with an empty list instead of
        /// null.
        /// </summary>
        public CategoryNodeViewModel() { this.children = new List<CategoryNodeViewModel>(); }
    }
}
