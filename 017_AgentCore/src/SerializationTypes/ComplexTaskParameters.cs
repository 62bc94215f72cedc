/*
 * Holds one task parameter as name, value and data-type strings, with a parameterless constructor
 * for serializers.
 */
namespace Agent.Core.SerializationTypes
{
    public class ComplexTaskParameters
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }

        public ComplexTaskParameters()
        {

        }
    }
}
