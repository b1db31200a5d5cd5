using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Validators
{
    public static class LabelValueValidator
    {
        /// <summary>
        /// Returns (true, null) on success; ErrorMessage is set only when IsValid is false.
        /// </summary>
        public static (bool IsValid, string ErrorMessage) ValidateValueByType(string value, GlobalLabelKey globalKey)
        {
            // Type names are matched case-sensitively, so "date" falls to the default branch and
            // is accepted.
            switch (globalKey.ValueType)
            {
                case "Date":
                    // Check if the value is a valid date format (including time if applicable)
                    if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateValue))
                    {
                        return (false, $"Value '{value}' is not a valid date format.");
                    }
                    return (true, null); // Valid date
                case "Dropdown":
                    // Check if the value exists in the Options list
                    if (globalKey.Options != null && globalKey.Options.Contains(value, StringComparer.OrdinalIgnoreCase))
                    {
                        return (true, null); // Valid dropdown option
                    }
                    return (false, $"Value '{value}' is not in the allowed options: {string.Join(", ", globalKey.Options ?? new List<string>())}");
                case "Text":
                    // Text type doesn't require validation, all values are valid
                    return (true, null);
                // Unknown types pass, so adding a new type needs its own case here to be enforced.
                default:
                    // Unknown type, no validation performed
                    return (true, null);
            }
        }
    }
}
