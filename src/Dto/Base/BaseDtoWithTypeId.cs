using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Newtonsoft.Json;
using Ralrolio.Core.Infraestructure.Utils.Threading;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;

namespace Ralrolio.Core.Application.Dto.Base
{
    /// <summary>
    /// Class to be used as base for DTO objects.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public abstract class BaseDtoWithTypeId<TTypeId> : PropertyChangedBase, IDataErrorInfo
    {
        /// <summary>
        /// Resolved lazily once and then shared by every DTO of the same TTypeId.
        /// </summary>
        private static IDispatcher currentDispatcher;

        private TTypeId id;
        private bool logNotifyOfPropertyChange;

        /// <summary>
        /// If is a new entity
        /// </summary>
        public abstract bool IsNew { get; }


        /// <summary>
        /// Unique id
        /// </summary>
        public TTypeId Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Errors for Interface idataerrorinfo
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Errors added by hand through AddError; they are merged into errors on every validation
        /// and survive it.
        /// </summary>
        private Dictionary<string, List<string>> artificialErrors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Inicializador base
        /// </summary>
        protected BaseDtoWithTypeId()
        {
            this.Id = default(TTypeId);
        }

        #region IDataErrorInfo

        /// <summary>
        /// True si es valido
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !this.HasErrors;
            }
        }

        /// <summary>
        /// Has error validation
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // A property with an empty list does not count, so RemoveErrors leaves a key
                // behind without making the object invalid.
                return this.errors.Any(propErrors => propErrors.Value != null && propErrors.Value.Count > 0);
            }
        }

        /// <summary>
        /// Set de Id
        /// </summary>
        public BaseDtoWithTypeId<TTypeId> SetId(TTypeId id)
        {
            this.Id = id;
            return this;
        }

        /// <summary>
        /// Error en todo el objeto
        /// </summary>
        public string Error
        {
            get
            {
                if (this.HasErrors)
                {
                    return this.BuildErrorMessage();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Recupera el mensaje de error
        /// </summary>
        /// <returns>Devuelve el string montado a partir de la lista de errores</returns>
        private string BuildErrorMessage()
        {
            string outputString = string.Empty;
            // Each message loses one trailing period and ends with " \n"; the final newline is cut
            // and one period appended. Example: "A." and "B" give "A \nB .".
            foreach (string err in this.errors.SelectMany(err => err.Value.ToList()))
            {
                string error = err;
                if (err.Length > 1 && err.EndsWith("."))
                {
                    error = error.Remove(error.Length - 1, 1);
                }

                outputString = outputString + error + " \n";
            }

            if (!string.IsNullOrEmpty(outputString))
            {
                outputString = outputString.Remove(outputString.Length - 1, 1);
                outputString += ".";
            }
            return outputString;
        }

        /// <summary>
        /// Error de una propiedad
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string error = null;

                // Messages for one property are joined with ", "; null rather than empty means no
                // error.
                if (this.errors.ContainsKey(propertyName) && this.errors[propertyName] != null && this.errors[propertyName].Count > 0)
                    error = string.Join(", ", this.errors[propertyName].ToList());

                return error;
            }
        }

        /// <summary>
        /// Metodo que retorna true si una propiedad tiene un error
        /// </summary>
        public bool HasError(string propertyName)
        {
            return this.errors.ContainsKey(propertyName) && this.errors[propertyName] != null && this.errors[propertyName].Count > 0;
        }

        /// <summary>
        /// Añade un error a una propiedad del objeto
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        /// <param name="error">Texto de error</param>
        public BaseDtoWithTypeId<TTypeId> AddError(string propertyName, string error, bool addOrUpdate = false)
        {
            // AddError revalidates at once, so errors reflects the new message immediately;
            // addOrUpdate replaces the messages the property already had.
            if (this.artificialErrors.ContainsKey(propertyName))
            {
                if (addOrUpdate) this.artificialErrors[propertyName].Clear();
                this.artificialErrors[propertyName].Add(error);
            }
            else
            {
                this.artificialErrors.Add(propertyName, new List<string> { error });
            }

            // Without addOrUpdate, calling AddError twice with the same text stores the message twice.
            this.Validate();

            return this;
        }

        /// <summary>
        /// Elimina todos los errores de una propiedad
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad</param>
        public BaseDtoWithTypeId<TTypeId> RemoveErrors(string propertyName)
        {
            if (this.artificialErrors.ContainsKey(propertyName))
            {
                // The list is emptied but the key kept; only hand-added errors are removed,
                // attribute errors come back on the next validation.
                this.artificialErrors[propertyName].Clear();
                this.Validate();
            }

            return this;
        }

        /// <summary>
        /// Realiza validacion pero retorna los errores sin notificar los cambios
        /// </summary>
        public Dictionary<string, List<string>> GetValidate()
        {
            var validationResults = new List<ValidationResult>();
            this.ValidateRecursively(this, validationResults);

            // Cleared only after all results are gathered, so validators never see a half-built
            // error set.
            this.errors.Clear();

            this.HandleValidationResults(validationResults);

            return this.errors;
        }

        public void Validate()
        {
            var validationResults = new List<ValidationResult>();
            this.ValidateRecursively(this, validationResults);

            this.errors.Clear();

            this.HandleValidationResults(validationResults);
        }

        private void ValidateRecursively(BaseDtoWithTypeId<TTypeId> dto, List<ValidationResult> validationResults)
        {
            this.Validate(dto, validationResults);

            // Skips only direct self-references; two DTOs listing each other in ToValidate recurse
            // without end.
            foreach (BaseDtoWithTypeId<TTypeId> toValidate in dto.ToValidate)
            {
                if (toValidate != dto)
                {
                    this.ValidateRecursively(toValidate, validationResults);
                }
            }
        }

        /// <summary>
        /// Realiza la validacion del objeto
        /// </summary>
        public virtual void Validate(BaseDtoWithTypeId<TTypeId> dto, List<ValidationResult> validationResults)
        {
            var context = new ValidationContext(dto, null, null);
            // The final true validates all properties, not just Required ones. Results without
            // member names are dropped later and never show up in errors.
            Validator.TryValidateObject(dto, context, validationResults, true);
        }

        /// <summary>
        /// Maneja los errores resultantes del test de validacion
        /// </summary>
        private void HandleValidationResults(List<ValidationResult> validationResults)
        {
            // Get a collection of the different members that had validation errors
            var membersInError = from res in validationResults
                                 from mname in res.MemberNames
                                 select new { res, mname }
                    into c
                                 group c.res by c.mname
                                     into g
                                 select g;

            // Iterate over the collection of members in error and add them in the errors collection (which is the local cache for errors)
            foreach (var err in membersInError.Where(x => !this.errors.ContainsKey(x.Key)))
            {
                var errList = err.Select(r => r.ErrorMessage).ToList();
                this.errors.Add(err.Key, errList);
            }

            // Artificial lists are added by reference when the property has no attribute errors,
            // so later errors edits reach artificialErrors.
            foreach (var err in this.artificialErrors)
            {
                if (this.errors.ContainsKey(err.Key))
                {
                    this.errors[err.Key].AddRange(err.Value);
                }
                else
                {
                    this.errors.Add(err.Key, err.Value);
                }
            }
        }

        /// <summary>
        /// Retorna lista incluyendo el objeto para realizar validación
        /// </summary>
        [JsonIgnore]
        public virtual IList<BaseDtoWithTypeId<TTypeId>> ToValidate
        {
            get
            {
                return new List<BaseDtoWithTypeId<TTypeId>> { this };
            }
        }

        public bool LogNotifyOfPropertyChange
        {
            get => logNotifyOfPropertyChange;
            set => logNotifyOfPropertyChange = value;
        }

        #endregion

        private static IDispatcher CurrentDispatcher
        {
            get
            {
                if (currentDispatcher == null)
                {
                    // If resolution returns null, it is retried on every notification because null
                    // is never cached.
                    currentDispatcher = ContainerBootstrapper.Resolve<IDispatcher>();
                }

                return currentDispatcher;
            }
        }

        public override void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            if (IsNotifying)
            {
                //Comprobamos que tengamos la interface de notificación del dispatcher.
                if (CurrentDispatcher != null)
                {
                    //Comprobamos que los dispatcher sean activos, sino simplemente lanzamos la notificación .
                    if (CurrentDispatcher.ExistSystemWindowsApplicationCurrent())
                    {
                        // Runs the handler on the dispatcher thread so UI-bound listeners are not
                        // updated from a worker thread.
                        CurrentDispatcher.Invoke(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
                    }
                    else
                    {
                        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                    }
                }
                else
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
            }

            // Logging runs even when IsNotifying is false, so suppressed notifications are still
            // logged.
            if (LogNotifyOfPropertyChange)
            {
                LoggerManager.GetLogger<BaseDtoWithTypeId<TTypeId>>().Debug("NotifyOfPropertyChange: {0}", propertyName);
            }
        }
    }
}
