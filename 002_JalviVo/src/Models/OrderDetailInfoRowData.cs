using System;
using MvvmHelpers;

namespace JalviVo.Models
{
    /// <summary>
    /// One product row of an order. The row total follows the quantity the user picks.
    /// </summary>
    public class OrderDetailInfoRowData : ObservableObject
    {
        private int _quantity;

        public Guid OrderDetailId { get; set; }
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public int UnitPrice { get; set; }

        public int Quantity
        {
            get => _quantity;
            set
            {
                if (SetProperty(ref _quantity, value))
                {
                    OnPropertyChanged(nameof(DetailTotalPrice));
                }
            }
        }

        public int DetailTotalPrice => Quantity * UnitPrice;
    }
}
