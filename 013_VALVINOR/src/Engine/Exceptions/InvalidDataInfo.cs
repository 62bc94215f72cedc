/*
 * Mutable pair of an error message and the name of the property it concerns; either may be null.
 */
namespace VALVINOR.Engine.Exceptions
{
    public class InvalidDataInfo
    {
        public InvalidDataInfo(string message, string propertyName)
        {
            ErrorInfo = message;
            PropertyName = propertyName;
        }

        public string ErrorInfo { get; set; }
        public string PropertyName { get; set; }
    }
}
