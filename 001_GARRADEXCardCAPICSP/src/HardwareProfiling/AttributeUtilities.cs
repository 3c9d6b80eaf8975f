/*
 * Resolves a property from a lambda such as () => someObject.SomeProperty and reads the attributes
 * placed on that property through reflection. GetPropertyInfo unwraps the lambda body to a
 * PropertyInfo, and the three attribute helpers build on it. Each helper therefore returns null,
 * rather than throwing, when the lambda does not name a property.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using TaltaRen;

namespace GARRADEX.CardCAPICSP.HardwareProfiling {
    class AttributeUtilities {

        #region Static methods

        /// <summary>
        /// Only a body that is a plain member access counts. A method call or a constant gives no
        /// MemberExpression, and an access to a field gives a FieldInfo. Both cases are written to
        /// the console and return null instead of throwing.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T>(Expression<Func<T>> propertyLambda) {
            PropertyInfo retValue = null;
            try {
                MemberExpression me = propertyLambda.Body as MemberExpression;

                if (me == null) {
                    throw new Exception(string.Format(
                        "Expression '{0}' doesn't refers to a property.",
                        propertyLambda.ToString()));
                }

                retValue = me.Member as PropertyInfo;
                if (retValue == null) {
                    throw new Exception(string.Format(
                        "Expression '{0}' refers to a field, not a property.",
                        propertyLambda.ToString()));
                }

            } catch (Exception ex) {
                retValue = null;
                Console.WriteLine(Utilities.__FUNCTION__ + ": Exception occurred - " + ex.Message + ".");
            }

            return retValue;
        }

        /// <summary>
        /// Returns an attributes if provided.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyLambda"></param>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public static object[] GetCustomAttributes<T>(Expression<Func<T>> propertyLambda, Type attributeType) {
            // Inherited attributes are included in both branches. A null attributeType returns
            // every attribute on the property.
            PropertyInfo propInfo = GetPropertyInfo(propertyLambda);

            if (attributeType != null) {
                return propInfo?.GetCustomAttributes(attributeType, true);
            } else {
                return propInfo?.GetCustomAttributes(true);
            }
        }

        /// <summary>
        /// Returns the specific attrbute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyLambda"></param>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public static object GetCustomAttribute<T>(Expression<Func<T>> propertyLambda, Type attributeType) {
            // Null when the lambda names no property or when the attribute is absent.
            return GetPropertyInfo(propertyLambda)?.GetCustomAttribute(attributeType, true);
        }

        /// <summary>
        /// Return named attributedtype's property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyLambda"></param>
        /// <param name="attributeType"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static object Get<T>(Expression<Func<T>> propertyLambda, Type attributeType, string propertyName) {
            object attr = GetCustomAttribute(propertyLambda, attributeType);

            // propertyName must name a public property of attributeType. Its value is read from
            // the attribute instance found above.
            return attr == null ? null : attributeType.GetProperty(propertyName).GetValue(attr, null);
        }

        #endregion
    }
}
