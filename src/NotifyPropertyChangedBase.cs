/*
 * Base for view models that raise PropertyChanged. Callers pass either a property name string or a
 * lambda such as () => Title, whose property name is read from the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace ObbeNor
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if a handler is removed in between.
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var propertyName = GetPropertyName(property);
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Retrieves the name of the property via reflection
        /// Obviously, using it frequently may slow down the application in case of heavy use
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            // The body must be a plain member access, or this cast throws InvalidCastException; a
            // field access passes the cast but is rejected below.
            var expression = (MemberExpression)property.Body;

            var propertyInfo = expression.Member as PropertyInfo;

            if (propertyInfo == null)
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
