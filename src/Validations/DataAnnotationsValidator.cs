using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ralvavik.Belnetix.Validations
{
    public static class DataAnnotationsValidator
    {
        /// <summary>
        /// Checks every property's data annotations (and IValidatableObject) of the input, as the
        /// server would before accepting it.
        /// </summary>
        public static DataAnnotationsValidationResult Validate(object input)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(input, new ValidationContext(input), results, true);

            var validationResult = new DataAnnotationsValidationResult();
            foreach (var result in results)
            {
                validationResult.Add(result.ErrorMessage, result.MemberNames.FirstOrDefault());
            }

            return validationResult;
        }
    }
}
