using VALVINOR.Properties;
using VALVINOR.XPath;
using System;
using System.Runtime.Serialization;

namespace VALVINOR.Engine.Exceptions
{
    /// <summary>
    ///  Exception thrown when an XPath attribute cannot be compiled
    /// </summary>
    [Serializable]
    public class XPathAttributeCompilationException : Exception
    {
        public XPathAttributeCompilationException(XPathAttribute attribute)
        {
            // Message reads Attribute.Name, so null is rejected here.
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute));
        }

        protected XPathAttributeCompilationException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        public XPathAttribute Attribute { get; }

        /// <summary>
        /// Built on each read from the localized format and the attribute name, when the attribute is present.
        /// </summary>
        public override string Message => Attribute == null ? base.Message :
            string.Format(LocalizedStrings.XPathAttributeCompilationExceptionMessage_Format, Attribute.Name);
    }
}
