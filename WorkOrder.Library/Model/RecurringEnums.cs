using WorkOrder.Enums;

namespace WorkOrder.Model
{
    /// <summary>
    /// The repeat codes of RecurringRepeatType under the names the recurring page uses; None is no repeat.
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
    /// The same repeat codes as the detail page names them, plus the two irregular schedule codes
    /// (scheduled_maintenance_is_scheduled "1" and "4").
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
        IRREGULARLY = 1,
        IRREGULARLY_YEARLY = 4
    }

    /// <summary>
    /// Keys of the recurrence dictionary (the Recurring codes) as the recurring page writes them.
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
    /// The same keys as the detail page reads them.
    /// </summary>
    public enum RecurringOption
    {
        EndOn = Recurring.EndsOn,
        EndType = Recurring.EndType,
        RepeatOnMonth = Recurring.StartOn,
        Count = Recurring.EndAfterOccurrence
    }

    /// <summary>
    /// End type 0: the schedule never ends.
    /// </summary>
    public enum WORecurringEnd
    {
        Never = 0
    }

    /// <summary>
    /// WorkOrder.RecurringType codes of the three occurrence kinds.
    /// </summary>
    public static class WORecurringTypes
    {
        public const int Regularly = 3;
        public const int IrregularlyRecurring = 1;
        public const int IrregularlyYearly = 4;
    }
}
