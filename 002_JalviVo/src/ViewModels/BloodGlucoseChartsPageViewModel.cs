/*
 * Holds two bindable chart-point types and a chart page view model that only passes its services
 * to ViewModelBase. Each point type stores a number and a TestState label. Each setter raises a
 * property change only when the new value differs from the stored one, so bindings skip redundant
 * updates.
 */
using MvvmHelpers;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class AverageChartInfo : ObservableObject
    {
        private double _average;
        public double Average
        {
            get => _average;
            set
            {
                // Exact equality: assigning the same number again raises nothing, but NaN never
                // equals itself, so assigning NaN raises a change every time.
                if (_average == value)
                    return;
                _average = value;
                OnPropertyChanged();
            }
        }

        private string _testState;
        public string TestState
        {
            get => _testState;
            set
            {
                // Ordinal comparison treats two nulls as equal and is case-sensitive, so changing
                // "High" to "high" counts as a change.
                if (string.Equals(_testState, value, System.StringComparison.Ordinal))
                    return;
                _testState = value;
                OnPropertyChanged();
            }
        }
    }

    public class StateChartInfo : ObservableObject
    {
        private double _value;
        public double Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }

        private string _testState;

        public string TestState
        {
            get => _testState;
            set
            {
                if (string.Equals(_testState, value, System.StringComparison.Ordinal))
                    return;
                _testState = value;
                OnPropertyChanged();
            }
        }
    }

    public class BloodGlucoseChartsPageViewModel : ViewModelBase
    {
        public BloodGlucoseChartsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            
        }
    }
}
