/*
 * Holds one approval route entry. Date, staff, comment and status are fixed by the constructor,
 * and the other fields stay settable.
 */
using System;

namespace WorkOrder.Model
{
	public class ApprovalRoute
	{
		public int ID { get; set; }

		public bool IsActive { get; set; }

		public DateTime Date { get; private set; }

		public StaffModel Staff { get; private set; }

		public string Comment { get; private set; }

		public bool Status { get; private set; }

		public DateTime? ApprovedOn { get; set; }

		public int Sequence { get; set; }

		public string UID { get; set; }

		public int WO_ID { get; set; }

		public ApprovalRoute(DateTime date, StaffModel staff, string comment, int status)
		{
			Date = date;
			Staff = staff;
			Comment = comment;
			// Only a status of 1 becomes true; 0, 2 or any other number becomes false.
			Status = status == 1;
		}
	}
}
