using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTro.XMLTools
{
    /// <summary>
    /// One value to read from an XML document; DefaultValue is the fallback when the leaf is
    /// absent.
    /// </summary>
    public class XmlLeafNodeItem
    {
        public string ContextId          { get; set; }
        public string ContextName        { get; set; }  // user given name for this case in this context
        public string XmlLeafName        { get; set; }  // element name of the leaf 
        public string DefaultValue       { get; set; }  // default value of the element value if not available
        /// <summary>
        /// XmlParentPath excludes the leaf name, which is kept separately in XmlLeafName.
        /// </summary>
        public string XmlParentPath      { get; set; }  // path route from leaf to parent not including leaf name
        public bool IsPreDefinedItem     { get; set; }
    }
}
