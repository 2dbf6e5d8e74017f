/*
 * Tracks validation messages per property for a Prism view model and exposes them through
 * INotifyDataErrorInfo. ValidateProperty runs data-annotation checks for one property with
 * Validator.TryValidateProperty. It then clears that property's old messages, stores the new ones
 * by member name and raises ValidationChanged. Every change to the stored errors goes through
 * OnErrorsChanged, which raises ErrorsChanged and property-change notifications for HasErrors,
 * AllErrorsList and Errors, so bindings refresh. On navigation to the page, each public property
 * for which GetAttributes returns something is validated once.
 */
using DryIoc;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace JalviVo.ViewModels
{
    public class ValidationBase : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Maps a member name to its messages. Keys stay after their list is cleared, so a list may
        /// be empty, and readers check Any rather than whether the key exists.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler ValidationChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public ValidationBase(INavigationService navigationService,
                              IPageDialogService pageDialogService,
                              IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {

        }

        /// <summary>
        /// With a name, returns a copy of that property's messages or an empty list. With a null or
        /// empty name, flattens every property's messages into one list.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (_errors.ContainsKey(propertyName) && _errors[propertyName].Any())
                {
                    return _errors[propertyName].ToList();
                }

                return new List<string>();
            }
            return _errors.SelectMany(err => err.Value.ToList()).ToList();
        }

        public IEnumerable<string> GetAllErrors()
        {
            // The cast succeeds because AllErrorsList always returns a List<string>.
            return (IEnumerable<string>)AllErrorsList;
        }

        [JsonIgnore]
        public IEnumerable AllErrorsList
        {
            get
            {
                // Null lists are skipped, and an empty dictionary yields a fresh empty list.
                if (_errors != null && _errors.Any())
                {
                    List<string> allerrors = new List<string>();

                    foreach (KeyValuePair<string, List<string>> item in _errors)
                    {
                        if (item.Value != null)
                            allerrors.AddRange(item.Value);
                    }

                    return allerrors;

                }
                return new List<string>();
            }
        }

        [JsonIgnore]
        public bool HasErrors => _errors.Any(propErrors => propErrors.Value.Any());


        [JsonIgnore]
        public Dictionary<string, List<string>> Errors => _errors;


        public virtual void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            // Validator.TryValidateProperty checks the attributes on the member named by
            // MemberName. CallerMemberName fills in that name when this is called from a property
            // setter.
            var context = new ValidationContext(this, null, null) { MemberName = propertyName };
            var validationResults = new List<ValidationResult>();
            Validator.TryValidateProperty(value, context, validationResults);

            // Old messages are cleared before new ones are added; otherwise each call would append
            // the same messages again.
            RemoveErrorsByPropertyName(propertyName);
            HandleValidationResults(validationResults, propertyName);
            OnValidationChanged();
        }

        private void HandleValidationResults(List<ValidationResult> validationResults, string propertyName)
        {
            foreach (var validationResult in validationResults)
            {
                // A result that names members is filed under each of them, e.g. MemberNames
                // {"A","B"} adds the message to both "A" and "B", even if neither is propertyName.
                // A result that names no members goes under propertyName.
                if (validationResult.MemberNames != null && validationResult.MemberNames.Count() > 0)
                {

                    foreach (var memeberName in validationResult.MemberNames)
                    {
                        if (_errors.ContainsKey(memeberName))
                        {
                            _errors[memeberName].Add(validationResult.ErrorMessage);
                        }
                        else
                        {
                            _errors.Add(memeberName, new List<string>() { validationResult.ErrorMessage });
                        }
                    }

                }
                else
                {
                    if (_errors.ContainsKey(propertyName))
                    {
                        _errors[propertyName].Add(validationResult.ErrorMessage);
                    }
                    else
                    {
                        _errors.Add(propertyName, new List<string>() { validationResult.ErrorMessage });
                    }
                }
                OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
            }
            // Raised even when there were no results, so listeners hear that the property's errors
            // may now be gone.
            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        private void RemoveErrorsByPropertyName(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && _errors.ContainsKey(propertyName) &&
                               _errors[propertyName].Any())
            {
                _errors[propertyName].Clear();
                // Null arguments signal that errors may have changed for the object as a whole,
                // not one property.
                OnErrorsChanged(new DataErrorsChangedEventArgs(null));
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // GetType() returns the runtime type, so properties declared on the derived view model
            // are included.
            var properties = this.GetType().GetProperties().Select(prop => new { prop, attrs = prop.GetAttributes().ToList() })
                                              .Where(a => a.attrs.Count != 0)
                                              .Select(a => a.prop);

            var propertiesToValidate = properties.ToList();

            foreach (var property in propertiesToValidate)
            {
                // Each property is validated with its current value, so errors can show as soon as
                // the page appears.
                ValidateProperty(property.GetValue(this), property.Name);
            }
        }

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
            // The computed properties raise no change notifications of their own, so bindings to
            // them are refreshed here.
            OnPropertyChanged("HasErrors");
            OnPropertyChanged("AllErrorsList");
            OnPropertyChanged("Errors");
        }

        protected virtual void OnValidationChanged()
        {
            ValidationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
