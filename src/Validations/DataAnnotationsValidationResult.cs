/*
 * Collects validation errors as member and message pairs, and the result is valid exactly when the
 * list is empty. Add and AddRange return the same instance so that calls can be chained.
 * ConsolidatedMessage turns the collected messages into one bulleted, multi-line string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.Collections.Extensions;

namespace Ralvavik.Belnetix.Validations
{
    public class DataAnnotationsValidationResult
    {
        public List<ValidationError> ValidationErrors { get; }

        public bool IsValid => !ValidationErrors.Any();

        public DataAnnotationsValidationResult()
        {
            ValidationErrors = new List<ValidationError>();
        }

        /// <summary>
        /// The message comes before the member name here, which is the reverse of the
        /// ValidationError constructor's order.
        /// </summary>
        public DataAnnotationsValidationResult Add(string errorMessage, string memberName)
        {
            ValidationErrors.Add(new ValidationError(memberName, errorMessage));
            return this;
        }

        public string ConsolidatedMessage
        {
            get
            {
                // Returns null rather than an empty string when there are no errors. For the
                // messages "Name required" and "Age invalid", the result is "* Name required" and
                // "* Age invalid" on separate lines.
                if (ValidationErrors == null || !ValidationErrors.Any())
                {
                    return null;
                }

                return ValidationErrors.Select(x => "* " + x.ErrorMessage).JoinAsString(Environment.NewLine);
            }
        }

        public DataAnnotationsValidationResult AddRange(IEnumerable<ValidationError> validationErrors)
        {
            // List.AddRange throws ArgumentNullException if the sequence passed in is null.
            ValidationErrors.AddRange(validationErrors);

            return this;
        }
    }

    public class ValidationError
    {
        public string MemberName { get; set; }

        public string ErrorMessage { get; set; }

        public ValidationError(string memberName, string errorMessage)
        {
            MemberName = memberName;
            ErrorMessage = errorMessage;
        }
    }
}
