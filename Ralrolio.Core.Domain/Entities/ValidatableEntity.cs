/*
 * Validates an entity through its data annotation attributes and wraps the collected errors in a
 * result that reports validity and joins the messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Entidad que se valida con las anotaciones de datos de sus propiedades.
    /// </summary>
    public abstract class ValidatableEntity : Entity
    {
        public EntityValidationResult Validate()
        {
            var results = new List<ValidationResult>();
            // The final true checks every validation attribute, not only Required;
            // TryValidateObject collects failures into results instead of throwing.
            Validator.TryValidateObject(this, new ValidationContext(this, null, null), results, true);
            return new EntityValidationResult(results);
        }
    }

    public class EntityValidationResult
    {
        private readonly IList<ValidationResult> results;

        public EntityValidationResult(IList<ValidationResult> results)
        {
            this.results = results;
        }

        public bool IsValid
        {
            // Valid exactly when validation produced no results.
            get { return results.Count == 0; }
        }

        /// <summary>
        /// Un mensaje por línea.
        /// </summary>
        public string GetErrorsAsString()
        {
            // Gives an empty string when there are no errors.
            return string.Join(Environment.NewLine, results.Select(x => x.ErrorMessage));
        }
    }
}
