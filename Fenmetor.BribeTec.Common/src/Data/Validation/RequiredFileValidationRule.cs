/*
 * Requires a file value to be present, in either its single-file form or its multi-file form.
 */
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public class RequiredFileValidationRule<T> : IValidationRule<T>
    {
        /// <summary>
        /// The message is copied from DefaultMessage when the rule is created, so later changes to
        /// DefaultMessage don't reach existing rules.
        /// </summary>
        public string ValidationMessage { get; set; } = DefaultMessage;

        public ValidatableObject<T> Owner { get; set; }

        public static string DefaultMessage { get; set; } = string.Empty;

        public RequiredFileValidationRule()
        {
        }

        /// <summary>
        /// Fails on null, and whenever T is not exactly FileValue. In multi-file mode at least one
        /// entry is needed; otherwise SingleFile must carry a non-empty FileName.
        /// </summary>
        public bool Validate(T value)
        {
            if (value == null || typeof(T) != typeof(FileValue))
            {
                return false;
            }

            var fileValue = value as FileValue;

            return fileValue.IsMultiFileEnabled ? fileValue.MultipleFilesValue.Any() : !string.IsNullOrEmpty(fileValue.SingleFile?.FileName);
        }
    }
}
