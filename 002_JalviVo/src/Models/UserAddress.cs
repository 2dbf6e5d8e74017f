/*
 * Holds one user address as a bindable model. Every property setter compares the new value with
 * the stored field and returns early when nothing changed; otherwise it stores the value and
 * raises PropertyChanged through OnPropertyChanged. User, City, AddressType, MapUrl and IsSelected
 * are skipped by Newtonsoft.Json, so serialized output links to the user and city through UserId
 * and CityId. MapUrl is derived from GEOLocation, which is why that setter announces a MapUrl
 * change as well as its own.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalviVo.Annotations;
using Newtonsoft.Json;

namespace JalviVo.Models
{
    public class UserAddress : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, assigned only inside the matching property setters so that each real
        /// change raises a notification.
        /// </summary>
        private Guid _id;
        private int _version;
        private bool _isDeleted;
        private bool _isv;
        private User _user;
        private string _userId;
        private City _city;
        private Guid _cityId;
        private string _address;
        private AddressType _addressType;
        private string _phoneNumber;
        private string _gpsLocation;
        private string _postalCode;
        private bool _isMainPostalAddress;
        private bool _selected;

        /// <summary>
        /// Each new instance gets a fresh random Id, which later assignment such as deserialization
        /// can replace. Assigning false to ISV matches the field's default, so that setter returns
        /// early and raises nothing.
        /// </summary>
        public UserAddress()
        {
            Id = Guid.NewGuid();
            ISV = false;
        }


        #region Properties

        public Guid Id
        {
            get => _id;
            set
            {
                // An equal value returns before the field is written, so assigning the same Id
                // again raises no event.
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        public int Version
        {
            get => _version;
            set
            {
                if (_version == value)
                    return;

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
                    return;

                _isDeleted = value;
                OnPropertyChanged();
            }
        }

        public bool ISV
        {
            get => _isv;
            set
            {
                if (_isv == value)
                    return;

                _isv = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept out of JSON; the serialized link to the user is UserId.
        /// </summary>
        [JsonIgnore]
        public User User
        {
            get => _user;
            set
            {
                if (Equals(_user, value))
                    return;

                _user = value;
                OnPropertyChanged();
            }
        }

        public string UserId
        {
            get => _userId;
            set
            {
                // Ordinal comparison: a change only in letter case counts as a change and raises
                // the event, while null replacing null does not.
                if (string.Equals(_userId, value, StringComparison.Ordinal))
                    return;

                _userId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept out of JSON; the serialized link to the city is CityId, which stays Guid.Empty
        /// until assigned.
        /// </summary>
        [JsonIgnore]
        public City City
        {
            get => _city;
            set
            {
                // Static object.Equals treats two nulls as equal, so clearing an already empty
                // City raises nothing.
                if (Equals(_city, value))
                    return;

                _city = value;
                OnPropertyChanged();
            }
        }

        public Guid CityId
        {
            get => _cityId;
            set
            {
                if (_cityId == value)
                    return;

                _cityId = value;
                OnPropertyChanged();
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                if (string.Equals(_address, value, StringComparison.Ordinal))
                    return;

                _address = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not serialized, so after a JSON round trip AddressType holds the field's default rather
        /// than the value it had before.
        /// </summary>
        [JsonIgnore]
        public AddressType AddressType
        {
            get => _addressType;
            set
            {
                if (_addressType == value)
                    return;

                _addressType = value;
                OnPropertyChanged();
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
                    return;

                _phoneNumber = value;
                OnPropertyChanged();
            }
        }

        public string GEOLocation
        {
            get => _gpsLocation;
            set
            {
                if (string.Equals(_gpsLocation, value, StringComparison.Ordinal))
                    return;

                _gpsLocation = value;
                // MapUrl has no setter of its own, so raising it here is what tells bound views to
                // refresh the map when the location changes; it fires before the GEOLocation
                // notification.
                OnPropertyChanged("MapUrl");
                OnPropertyChanged();
            }
        }

        public string PostalCode
        {
            get => _postalCode;
            set
            {
                if (string.Equals(_postalCode, value, StringComparison.Ordinal))
                    return;

                _postalCode = value;
                OnPropertyChanged();
            }
        }

        public bool IsMainPostalAddress
        {
            get => _isMainPostalAddress;
            set
            {
                if (_isMainPostalAddress == value)
                    return;

                _isMainPostalAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt on every read by appending GEOLocation to a fixed static map request; a null
        /// location leaves the trailing value empty. Not serialized because it is always recomputed
        /// from GEOLocation.
        /// </summary>
        [JsonIgnore]
        public string MapUrl
            => $"https://open.mapquestapi.com/staticmap/v4/getmap?key=YOUR_MAPQUEST_API_KEY&size=600,600&type=map&imagetype=jpg&pois=1,{GEOLocation}";


        /// <summary>
        /// Selection flag kept out of JSON, so every deserialized instance starts with it false.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;

                _selected = value;
                OnPropertyChanged();
            }
        }
        #endregion



        #region Notification

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
