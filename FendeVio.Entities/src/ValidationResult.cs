/*
 * ValidationResult pairs a key with a message. ValidationException wraps a set of results and
 * takes the first result's message as its own. Validator<T> lets callers validate an untyped
 * object through IValidator while subclasses implement a typed Validate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ComVisible(false)]
    public class ValidationResult
    {
        public ValidationResult(string key, string message)
        {
            Key = key;
            Message = message;
        }
        public string Key { get; private set; }
        public string Message { get; private set; }
    }

    [ComVisible(false)]
    public class ValidationException : System.Exception
    {
        /// <summary>
        /// The results are enumerated twice, once for the message and once for ToArray; an empty
        /// sequence makes First throw InvalidOperationException before the exception is built.
        /// </summary>
        public ValidationException(IEnumerable<ValidationResult> r)
            : base(GetFirstErrorMessage(r))
        {
            // ToArray takes a snapshot, so later changes to the source sequence do not reach
            // Errors.
            Errors = new System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult>(r.ToArray());
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult> Errors { get; private set; }

        private static string GetFirstErrorMessage(IEnumerable<ValidationResult> errors)
        {
            var first = errors.First();
            return first.Message;
        }
    }

    [ComVisible(false)]
    public abstract class Validator<T> : IValidator
    {
        protected abstract IEnumerable<ValidationResult> Validate(T entity);
        IEnumerable<ValidationResult> IValidator.Validate(object entity)
        {
            if (entity == null)
            {
                throw new System.ArgumentNullException("entity");
            }
            // The cast throws InvalidCastException when the object is not a T.
            return Validate((T)entity);
        }
    }
}
