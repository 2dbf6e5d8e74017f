/*
 * Holds one day's line of a blood glucose notebook, split into breakfast, lunch, dinner and an
 * extra "other" slot. Breakfast, lunch and dinner each hold the time and value before and after
 * the meal, insulin doses with their types, and goal ranges. The other slot holds one time and
 * value with doses, but no goals. These are plain properties with no storage or JSON attributes.
 */
using System;

namespace JalviVo.Models
{
    public class BloodGlucoseNotebookRow
    {
        /// <summary>
        /// A DateTime, unlike the DateTimeOffset test date on a reading, so a date copied from a
        /// reading loses its offset.
        /// </summary>
        public DateTime Date { get; set; }

        public decimal? WeightAverage { get; set; }

        /// <summary>
        /// Nullable, so a missing reading stays null instead of becoming a midnight time; the
        /// matching value is a decimal, while a reading's Value is a double and needs an explicit
        /// cast.
        /// </summary>
        public TimeSpan? BeforeBFTime { get; set; }
        public decimal? BeforeBFValue { get; set; }
        /// <summary>
        /// Doses stay double as they are on a reading; only glucose values, goals and HbA1c are
        /// decimal in this row.
        /// </summary>
        public double? BFRegularInsulin { get; set; }
        public RegularInsulinType BFRegularInsulinType { get; set; }
        public double? BFNPHInsulin { get; set; }
        public NphInsulinType BFNphInsulinType { get; set; }
        public double? BFMixInsulin { get; set; }
        public MixInsulinType BFMixInsulinType { get; set; }
        public TimeSpan? AfterBFTime { get; set; }
        public decimal? AfterBFValue { get; set; }
        /// <summary>
        /// Goals are nullable decimals, while a reading stores its targets as non-nullable ints,
        /// which convert implicitly; for example, a target of 70 becomes 70m.
        /// </summary>
        public decimal? BeforeBFMinGoal { get; set; }
        public decimal? BeforeBFMaxGoal { get; set; }
        public decimal? AfterBFMinGoal { get; set; }
        public decimal? AfterBFMaxGoal { get; set; }

        public TimeSpan? BeforeLunchTime { get; set; }
        public decimal? BeforeLunchValue { get; set; }
        public double? LunchRegularInsulin { get; set; }
        public RegularInsulinType LunchRegularInsulinType { get; set; }
        public double? LunchNPHInsulin { get; set; }
        public NphInsulinType LunchNphInsulinType { get; set; }
        public double? LunchMixInsulin { get; set; }
        public MixInsulinType LunchMixInsulinType { get; set; }
        public TimeSpan? AfterLunchTime { get; set; }
        public decimal? AfterLunchValue { get; set; }
        public decimal? BeforeLunchMinGoal { get; set; }
        public decimal? BeforeLunchMaxGoal { get; set; }
        public decimal? AfterLunchMinGoal { get; set; }
        public decimal? AfterLunchMaxGoal { get; set; }

        public TimeSpan? BeforeDinnerTime { get; set; }
        public decimal? BeforeDinnerValue { get; set; }
        public double? DinnerRegularInsulin { get; set; }
        public RegularInsulinType DinnerRegularInsulinType { get; set; }
        public double? DinnerNPHInsulin { get; set; }
        public NphInsulinType DinnerNphInsulinType { get; set; }
        public double? DinnerMixInsulin { get; set; }
        public MixInsulinType DinnerMixInsulinType { get; set; }
        public TimeSpan? AfterDinnerTime { get; set; }
        public decimal? AfterDinnerValue { get; set; }
        public decimal? BeforeDinnerMinGoal { get; set; }
        public decimal? BeforeDinnerMaxGoal { get; set; }
        public decimal? AfterDinnerMinGoal { get; set; }
        public decimal? AfterDinnerMaxGoal { get; set; }

        /// <summary>
        /// This slot has no after-meal reading and no goal properties.
        /// </summary>
        public TimeSpan? OtherTime { get; set; }
        public decimal? OtherValue { get; set; }
        public double? OtherRegularInsulin { get; set; }
        public RegularInsulinType OtherRegularInsulinType { get; set; }
        public double? OtherNPHInsulin { get; set; }
        public NphInsulinType OtherNphInsulinType { get; set; }
        public double? OtherMixInsulin { get; set; }
        public MixInsulinType OtherMixInsulinType { get; set; }

        /// <summary>
        /// HbA1c and its bounds are decimal here but nullable double on a reading, so copying them
        /// needs an explicit conversion.
        /// </summary>
        public decimal? HbA1c { get; set; }
        public decimal? HbA1cMax { get; set; }
        public decimal? HbA1cMin { get; set; }

        /// <summary>
        /// Free text for the day.
        /// </summary>
        public string Description { get; set; }
    }
}
