/*
 * One parameter: its id, name and value, plus storage type, discipline, parameter type, group and
 * a further Type, all kept as strings.
 */
using System;

namespace Layer.Common.DataContracts
{
    public sealed class Param
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string StorageType { get; set; }

        public string Discipline { get; set; }

        public string ParameterType { get; set; }

        public string ParameterGroup { get; set; }

        public string Type { get; set; }
    }
}
