/*
 * Holds one medical device's data as a bindable object for Xamarin.Forms views. Each settable
 * property writes its backing field and raises a change notification only when the new value
 * really differs, so bound views refresh just on real changes. Strings compare ordinally, value
 * types use ==, model references use the static object.Equals, and the nullable price uses
 * Nullable.Equals. ImageUrl is not stored but rebuilt from Id on every read, which is why the Id
 * setter also announces ImageUrl. No property depends on another being set first.
 */
using System;
using JalviVo.Helpers;
using JalviVo.Models;
using Xamarin.Forms;


namespace JalviVo.ViewModels
{
    /// <summary>
    /// ObservableObject supplies OnPropertyChanged; called with no argument, it takes the calling
    /// property's name, so each setter reports itself without a string literal.
    /// </summary>
    public class MedicalDeviceViewModel : MvvmHelpers.ObservableObject
    {
        private string _id;
        private int _version;
        private bool _isDeleted;
        private bool _isv;
        private string _medicalDeviceTypePersianTitle;
        private MedicalDeviceType _medicalDeviceType;
        private string _medicalDeviceTypeId;
        private string _model;
        private string _mark;
        private string _legalLicenseHolderCompany;
        private string _legalLicenseHolderCountryId;
        private string _oemAndFacilitiesCountryName;
        private string _oemAndFacilitiesCompany;
        private string _oemAndFacilitiesCountryId;
        private string _image;
        private string _url;
        private MedicalDevice _relatedMedicalDevice;
        private string _relatedMedicalDeviceId;
        private bool _isAvailableToOrder;
        /// <summary>
        /// Nullable so that "no price" (null) stays distinct from a price of 0.
        /// </summary>
        private int? _price;
        private string _title;
        private string _descriptions;
        /// <summary>
        /// Plain count with no range check; negative values are stored and announced like any
        /// other.
        /// </summary>
        private int _basketCount;

        public string Id
        {
            get => _id;
            set
            {
                // Ordinal comparison is case-sensitive: "ab12" to "AB12" counts as a change and
                // notifies, while null to null counts as equal and returns early.
                if (string.Equals(_id, value, StringComparison.Ordinal))
                {
                    return;
                }

                _id = value;
                // ImageUrl has no field of its own and is built from Id, so bindings on it must be
                // told to re-read whenever Id changes; this fires before Id's own notification.
                OnPropertyChanged(nameof(ImageUrl));
                OnPropertyChanged();
            }
        }


        public int Version
        {
            get => _version;
            set
            {
                // Returning early on an equal value keeps listeners from reacting to writes that
                // change nothing, such as a refresh that reassigns the same version.
                if (_version == value)
                {
                    return;
                }

                _version = value;
                OnPropertyChanged();
            }
        }

        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                if (_isDeleted == value)
                {
                    return;
                }

                _isDeleted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ISV keeps the same guard-then-notify pattern as the other flags.
        /// </summary>
        public bool ISV
        {
            get => _isv;
            set
            {
                if (_isv == value)
                {
                    return;
                }

                _isv = value;
                OnPropertyChanged();
            }
        }


        public string MedicalDeviceTypePersianTitle
        {
            get => _medicalDeviceTypePersianTitle;
            set
            {
                // Same ordinal rule as Id: a title that differs only in letter case still raises a
                // notification.
                if (string.Equals(_medicalDeviceTypePersianTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _medicalDeviceTypePersianTitle = value;
                OnPropertyChanged();
            }
        }


        public MedicalDeviceType MedicalDeviceType
        {
            get => _medicalDeviceType;
            set
            {
                // The static Equals is null-safe: null to null returns early, and null to an
                // instance or back notifies. Otherwise it defers to the model's Equals, which is
                // reference equality unless MedicalDeviceType overrides it.
                if (Equals(_medicalDeviceType, value))
                {
                    return;
                }

                // Only the object is stored here; MedicalDeviceTypeId and
                // MedicalDeviceTypePersianTitle are separate fields that this setter does not keep
                // in step.
                _medicalDeviceType = value;
                OnPropertyChanged();
            }
        }

        public string MedicalDeviceTypeId
        {
            get => _medicalDeviceTypeId;
            set
            {
                if (string.Equals(_medicalDeviceTypeId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _medicalDeviceTypeId = value;
                OnPropertyChanged();
            }
        }

        public string Model
        {
            get => _model;
            set
            {
                if (string.Equals(_model, value, StringComparison.Ordinal))
                {
                    return;
                }

                _model = value;
                OnPropertyChanged();
            }
        }

        public string Mark
        {
            get => _mark;
            set
            {
                if (string.Equals(_mark, value, StringComparison.Ordinal))
                {
                    return;
                }

                _mark = value;
                OnPropertyChanged();
            }
        }

        public string LegalLicenseHolderCompany
        {
            get => _legalLicenseHolderCompany;
            set
            {
                if (string.Equals(_legalLicenseHolderCompany, value, StringComparison.Ordinal))
                {
                    return;
                }

                _legalLicenseHolderCompany = value;
                OnPropertyChanged();
            }
        }

        public string LegalLicenseHolderCountryId
        {
            get => _legalLicenseHolderCountryId;
            set
            {
                if (string.Equals(_legalLicenseHolderCountryId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _legalLicenseHolderCountryId = value;
                OnPropertyChanged();
            }
        }

        public string OEMAndFacilitiesCountryName
        {
            get => _oemAndFacilitiesCountryName;
            set
            {
                if (string.Equals(_oemAndFacilitiesCountryName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oemAndFacilitiesCountryName = value;
                OnPropertyChanged();
            }
        }

        public string OEMAndFacilitiesCompany
        {
            get => _oemAndFacilitiesCompany;
            set
            {
                if (string.Equals(_oemAndFacilitiesCompany, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Company, country name and country id for the OEM side are independent fields;
                // setting one never touches the others.
                _oemAndFacilitiesCompany = value;
                OnPropertyChanged();
            }
        }

        public string OEMAndFacilitiesCountryId
        {
            get => _oemAndFacilitiesCountryId;
            set
            {
                if (string.Equals(_oemAndFacilitiesCountryId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oemAndFacilitiesCountryId = value;
                OnPropertyChanged();
            }
        }


        public string Image
        {
            get => _image;
            set
            {
                if (string.Equals(_image, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Image is a stored string and is unrelated to ImageUrl, which is derived from Id
                // alone.
                _image = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt on each read and converted implicitly from string by Xamarin.Forms. For example,
        /// Id "42" gives the picture URI followed by "?MedicalDeviceId=42", and a null Id leaves
        /// the parameter empty.
        /// </summary>
        public ImageSource ImageUrl => $"{AppConstants.MedicalDevicePictureUri}?MedicalDeviceId={Id}";

        public string URL
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal))
                {
                    return;
                }

                _url = value;
                OnPropertyChanged();
            }
        }

        public MedicalDevice RelatedMedicalDevice
        {
            get => _relatedMedicalDevice;
            set
            {
                // Same null-safe Equals rule as MedicalDeviceType. RelatedMedicalDeviceId is a
                // separate field and is not updated from this object.
                if (Equals(_relatedMedicalDevice, value))
                {
                    return;
                }

                _relatedMedicalDevice = value;
                OnPropertyChanged();
            }
        }

        public string RelatedMedicalDeviceId
        {
            get => _relatedMedicalDeviceId;
            set
            {
                if (string.Equals(_relatedMedicalDeviceId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _relatedMedicalDeviceId = value;
                OnPropertyChanged();
            }
        }


        public bool IsAvailableToOrder
        {
            get => _isAvailableToOrder;
            set
            {
                if (_isAvailableToOrder == value)
                {
                    return;
                }

                _isAvailableToOrder = value;
                OnPropertyChanged();
            }
        }

        public int? Price
        {
            get => _price;
            set
            {
                // Nullable.Equals treats null and null as equal but null and 0 as different, so
                // going from no price to a price of 0 still notifies.
                if (Nullable.Equals(_price, value))
                {
                    return;
                }

                _price = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }

        public string Descriptions
        {
            get => _descriptions;
            set
            {
                if (string.Equals(_descriptions, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptions = value;
                OnPropertyChanged();
            }
        }

        public int BasketCount
        {
            get => _basketCount;
            set
            {
                // Same guard as the other counters: writing the current count raises nothing.
                if (_basketCount == value)
                {
                    return;
                }

                _basketCount = value;
                OnPropertyChanged();
            }
        }
    }
}
