using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace ReportingEngine
{
    /// <summary>
    /// Encapsulates information about a scorecard item.
    /// Can be serialized as Json / as an XML field.
    /// </summary>
    public class ScoreCardItem
    {
        /// <summary>
        /// Name of scorecard item
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }
        /// <summary>
        /// Datatype used for the scorecard item; Decimal, String, etc. These come from .Net type names.
        /// </summary>
        [XmlElement("Datatype")]
        public string DataType { get; set; }
        /// <summary>
        /// Flag indicating whether or not this scorecard item should be used in analysis.
        /// </summary>
        [XmlElement("UseInReport")]
        public bool UseInReport { get; set; }
        /// <summary>
        /// Flag indicating whether or not this scorecard item should be graphed alongside others. Some values aren't easily charted.
        /// </summary>
        [XmlElement("ShowGraph")]
        public bool ShowGraph { get; set; }
        /// <summary>
        /// Flag indicating whether or not the scorecard item has a goal value defined. Some values have no meaningful goals.
        /// </summary>
        [XmlElement("ShowGoal")]
        public bool ShowGoal { get; set; }
        /// <summary>
        /// What goal value is useful for evaluating performance test success against?
        /// </summary>
        [XmlElement("Goal")]
        public double Goal { get; set; }
        /// <summary>
        /// Scorecard items are often displayed on horizontal bar charts. It is useful to specify whether the lengthy bar is associated with "good" performance or not, w/reference to the goal value.
        /// </summary>
        [XmlElement("HigherIsBetter")]
        public bool HigherIsBetter { get; set; }
        /// <summary>
        /// When building bar or other charts, the maximum value of the Y axis to be used generally comes from the goal value, but in some special cases TSLs may force it to a specific value.
        /// </summary>
        [XmlElement("YAxisMax")]
        public int YAxisMax { get; set; }
        /// <summary>
        /// On scorecard, the "nice name" title used in scorecard is stored here.
        /// </summary>
        [XmlElement("Title")]
        public string Title { get; set; }
        /// <summary>
        /// On scorecard, the "Description" column content is stored here.
        /// </summary>
        [XmlElement("Description")]
        public string Description { get; set; }

    }
}
