using System;

namespace Layer.Common.DataContracts
{
    /// <summary>
    /// Records one parameter change on an element in a model: the parameter id, its current value,
    /// method and stage strings, and the creation time.
    /// </summary>
    public class ParameterChange
    {
        /// <summary>
        /// Checked defaults to true on every new instance, not false.
        /// </summary>
        public bool Checked { get; set; } = true;
        public string DocumentId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string ModelRevitId { get; set; }
        public string ElementExternalId { get; set; }
        public string ElementId { get; set; }
        public string ElementName { get; set; }
        public string ParamId { get; set; }
        public string Method { get; set; }
        public string Stage { get; set; }
        public string CurrentValue { get; set; }
    }
}
