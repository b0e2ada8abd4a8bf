/*
 * Converts a bound collection to a bool: true when any ParameterModelBase in it is visible. When
 * the value is not enumerable, including null, the result is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Collections;
using BelneVel.Variables.SmartHmi.Model;

namespace BelneVel.Variables.SmartHmi.Utils
{
    public class AnyItemsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable list = value as IEnumerable;
            IEnumerable<ParameterModelBase> paraList = list?.Cast<ParameterModelBase>();
            // An empty collection gives false here. A value that is not a collection leaves result
            // null, which falls through to true.
            bool? result = paraList?.Any(p => p.IsVisible);
            
            if (result.HasValue)
            {
                return result.Value;
            }
            return true;
  
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
