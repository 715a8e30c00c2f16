/*
 * Integer codes for recurring work orders: one set assigns a number to each recurrence setting,
 * and the other numbers each supported repeat pattern.
 */
namespace WorkOrder.Enums
{
	/// <summary>
	/// Settings are numbered 0 to 7 with no gaps.
	/// </summary>
	public class Recurring
    {
        public const int RepeatType = 0;
        public const int RepeatEvery = 1;
        public const int RepeatOn = 2;
        public const int EndsOn = 3;
        public const int DayOfIndex = 4;
        public const int EndType = 5;
        public const int StartOn = 6;
        public const int EndAfterOccurrence = 7;
    }

    /// <summary>
    /// Repeat types are numbered from 1, so 0 matches no pattern.
    /// </summary>
    public class RecurringRepeatType
    {
        public const int Daily = 1;
        public const int EveryWeekday = 2;
        public const int EveryMonWedFri = 3;
        public const int EveryTueThur = 4;
        public const int Weekly = 5;
        public const int Monthly = 6;
        public const int Yearly = 7;
        public const int Quarterly = 8;
        public const int SemiAnnually = 9;
    }
}
