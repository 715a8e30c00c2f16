using WorkOrder.Enums;

namespace WorkOrder.Model
{
    /// <summary>
    /// A work order's repeat type (WorkOrder.RepeatType) and, for the two irregular ones, its
    /// schedule kind (ScheduleMaintenance: 1 irregular, 4 irregular yearly).
    /// </summary>
    public enum Occurring
    {
        DAILY = RecurringRepeatType.Daily,
        WEEKDAY = RecurringRepeatType.EveryWeekday,
        EVERY_3_DAY = RecurringRepeatType.EveryMonWedFri,
        EVERY_2_DAY = RecurringRepeatType.EveryTueThur,
        WEEKLY = RecurringRepeatType.Weekly,
        MONTHLY = RecurringRepeatType.Monthly,
        YEARLY = RecurringRepeatType.Yearly,
        QUARTERLY = RecurringRepeatType.Quarterly,
        SEMI_ANNUALLY = RecurringRepeatType.SemiAnnually,
        IRREGULARLY = WORecurringTypes.IrregularlyRecurring,
        IRREGULARLY_YEARLY = WORecurringTypes.IrregularlyYearly
    }

    /// <summary>
    /// The repeat types the recurrence page offers; None is no choice.
    /// </summary>
    public enum WORecurringType
    {
        None = 0,
        Daily = RecurringRepeatType.Daily,
        Monday_Friday = RecurringRepeatType.EveryWeekday,
        Mon_Wed_Fri = RecurringRepeatType.EveryMonWedFri,
        Tue_Thu = RecurringRepeatType.EveryTueThur,
        Weekly = RecurringRepeatType.Weekly,
        Monthly = RecurringRepeatType.Monthly,
        Yearly = RecurringRepeatType.Yearly,
        Quaterly = RecurringRepeatType.Quarterly,
        Semi_Annually = RecurringRepeatType.SemiAnnually
    }

    /// <summary>
    /// Schedule kinds of WorkOrder.RecurringType (ScheduleMaintenance).
    /// </summary>
    public static class WORecurringTypes
    {
        public const int IrregularlyRecurring = 1;
        public const int Regularly = 3;
        public const int IrregularlyYearly = 4;
    }

    /// <summary>
    /// Ends index of a regular repeat: 0 never, 1 after a count, 2 on a date.
    /// </summary>
    public enum WORecurringEnd
    {
        Never = 0
    }

    /// <summary>
    /// Keys of the values the recurrence page hands back through its regular callback.
    /// </summary>
    public enum WOSaveFields
    {
        RepeatType = Recurring.RepeatType,
        RepeatEvery = Recurring.RepeatEvery,
        RepeatWeeklyOn = Recurring.RepeatOn,
        RepeatPeriodEnd = Recurring.EndsOn,
        RepeatOn = Recurring.DayOfIndex,
        RepeatEnd = Recurring.EndType,
        RepeatStart = Recurring.StartOn,
        RepeatPeriodOccrence = Recurring.EndAfterOccurrence
    }

    /// <summary>
    /// The same keys under the names the detail page reads them by.
    /// </summary>
    public enum RecurringOption
    {
        EndOn = Recurring.EndsOn,
        EndType = Recurring.EndType,
        RepeatOnMonth = Recurring.StartOn,
        Count = Recurring.EndAfterOccurrence
    }
}
