/*
 * Pairs an add-in version number with a flag that marks that version as required.
 */
using System;

namespace Layer.Common.DataContracts
{
    public class AppVersion
    {
        public Version Version { get; set; }
        public bool Required { get; set; }
    }
}
