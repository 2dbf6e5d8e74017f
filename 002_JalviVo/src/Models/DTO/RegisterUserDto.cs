/*
 * Plain data carrier for a user profile: the User object plus birth date, height, gender and blood
 * type ids, before- and after-meal minimum and maximum values, optional HbA1c bounds, sickness
 * type ids and three insulin type ids.
 */
using System;
using System.Collections.Generic;

namespace JalviVo.Models.DTO
{
    public class RegisterUserDto
    {
        public bool IsUpdate { get; set; }
        public DateTime DateOfBirth { get; set; }
        public int Height { get; set; }
        public string GenderId { get; set; }

        public string BloodTypeId { get; set; }

        public User User { get; set; }

        public int MinimumBeforeMeal { get; set; }
        public int MaximumBeforeMeal { get; set; }
        public int MinimumAfterMeal { get; set; }
        public int MaximumAfterMeal { get; set; }

        /// <summary>
        /// Nullable, unlike the int meal bounds that default to 0, so these may be left unset.
        /// </summary>
        public decimal? MinimumHbA1c { get; set; }
        public decimal? MaximumHbA1c { get; set; }

        public bool ShowProfileOnNextLogin { get; set; }
        public List<Guid> SicknessTypeIds { get; set; }
        public string RegularInsulinTypeId { get; set; }
        public string NPHInsulinTypeId { get; set; }
        public string MixInsulinTypeId { get; set; }
    }
}
