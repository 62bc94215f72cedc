namespace Agent.Core.Robot.SerializationTypes
{
    /// <summary>
    /// One script result value, held as strings for the End_params JSON.
    /// </summary>
    public class ComplexTaskParameters
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
    }
}
