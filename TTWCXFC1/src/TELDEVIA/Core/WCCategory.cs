/*
 * Models a node in a category tree, holding an identifier, a name, a list of child nodes and a
 * link back to its parent.
 */
using System;
using System.Collections.Generic;

namespace TTWCXF_C1.Core
{
    public class WCCategory
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public List<WCCategory> Children { get; set; }
        public WCCategory Parent { get; set; }

        public WCCategory()
        {
            Children = new List<WCCategory>();
            Parent = null;
        }

        /// <summary>
        /// Chains to the parameterless constructor so Children starts empty; it does not add this
        /// node to parent.Children, so callers must link both directions themselves.
        /// </summary>
        public WCCategory(Guid guid, string name, WCCategory parent) : this()
        {
            Guid = guid;
            Name = name;
            Parent = parent;
        }
    }
}
