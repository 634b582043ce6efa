/*
 * Looks up a validator for each entity's runtime type through the injected factory and turns any
 * validation results into a single ValidationException. ValidateAll gathers the results of every
 * entity before throwing, so one exception reports problems across the whole collection. An empty
 * collection, or one that produces no results, returns normally.
 */
using System;
using System.Collections;
using System.Linq;
using FendeVio.Entities;

namespace FendeVio.Data.Validation
{
    public sealed class ValidationProvider : IValidationProvider
    {
        private readonly Func<Type, IValidator> validatorFactory;

        public ValidationProvider(Func<Type, IValidator> validatorFactory)
        {
            this.validatorFactory = validatorFactory;
        }

        public void Validate(object entity)
        {
            // ToArray runs the validator's lazily produced results before the length check.
            var results = validatorFactory(entity.GetType()).Validate(entity).ToArray();
            if (results.Length > 0)
            {
                throw new ValidationException(results);
            }
        }

        public void ValidateAll(IEnumerable entities)
        {
            var results = entities.Cast<object>()
                .Select(entity => new
                {
                    entity,
                    validator = validatorFactory(entity.GetType())
                })
                .SelectMany(a => a.validator.Validate(a.entity), (a, result) => result)
                .ToArray();

            if (results.Length > 0)
            {
                throw new ValidationException(results);
            }
        }
    }
}
