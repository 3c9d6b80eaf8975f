using System;
using System.Linq.Expressions;

namespace TaltaRen
{
    /// <summary>
    /// This class extends the attribute nature of a type and provides a string value
    /// which can be used at runtime to get back the string value of the property
    /// using the property delegate.
    /// </summary>
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        // Returns the string value attribute of the property
        // given by the lambda
        public static string Get<T>(
            Expression<Func<T>> propertyLambda)
        {
            return (string)AttributeUtilities.Get(
                propertyLambda,
                typeof(StringValueAttribute),
                "Value");
        }
    }
}
