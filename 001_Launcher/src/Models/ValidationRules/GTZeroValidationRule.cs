/*
 * Validates text input as a whole number above zero.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Launcher.Models.ValidationRules
{
    internal class GTZeroValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Text such as "0", "-3", "2.5" or "abc" fails. The value is cast to string, so a
            // value of any other type throws.
            if (int.TryParse((string) value, out int number) && number > 0) return ValidationResult.ValidResult;
            return new ValidationResult(false, "Please enter a number greater than 0");
        }
    }
}
