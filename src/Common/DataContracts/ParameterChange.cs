/*
 * Records one parameter change on an element: the document, model and element ids, the parameter,
 * its current value, Method and Stage strings and the creation time.
 */
using System;

namespace Layer.Common.DataContracts
{
    public class ParameterChange
    {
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

        /// <summary>
        /// Starts as true on every new instance.
        /// </summary>
        public bool Checked { get; set; } = true;
    }
}
