using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TaltaRen
{
    /// <summary>
    /// This class provides functions to serailize and deserialize.
    /// </summary>
    public static class GenericSerializer
    {
        /// <summary>
        /// This method is used to deserialize any xml data to object
        /// based on provided expected classname.
        /// </summary>
        /// <typeparam name="T">Expected class name.</typeparam>
        /// <param name="xmlString">Xml data string.</param>
        /// <returns>Returns a object of type T(ClassName).</returns>
        public static T DeSerialize<T>(string xmlString)
        {
            try
            {
                if (String.IsNullOrEmpty(xmlString))
                    return Activator.CreateInstance<T>();
                StringReader stringReader = new StringReader(xmlString);
                XmlSerializer seraializer = new XmlSerializer(typeof(T));
                return (T)seraializer.Deserialize(stringReader);
            }
            catch (Exception)
            {
                //failed to deserailize
            }
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// This method validates property in a object for nullable properties.
        /// </summary>
        /// <typeparam name="T">This is type of object.</typeparam>
        /// <param name="objectifiedXml">Input object of the type on this property to be validated</param>
        /// <returns>Returns true if the property is validated</returns>
        public static bool ValidateDeserialize<T>(T objectifiedXml)
        {
            foreach (PropertyInfo p in typeof(T).GetProperties())
                {
                    Attribute xmlElementAttribute = p.GetCustomAttribute(typeof(XmlElementAttribute));
                    if (xmlElementAttribute != null && !(xmlElementAttribute as XmlElementAttribute).IsNullable && p.GetValue(objectifiedXml) == null)
                    {
                        throw new Exception(TaltaRenResources.NOTINXMLCONFFILEERROR);
                    }
                }
            return true;
        }
    }
}
