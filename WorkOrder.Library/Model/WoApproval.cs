/*
 * Keeps a work order and a session in private read-only properties.
 */
namespace WorkOrder.Model
{
	public class WoApproval
	{
		private WorkOrder WorkOrder { get; }
		private SessionModel Session { get; }

		public WoApproval(WorkOrder wo, SessionModel session)
		{
			this.WorkOrder = wo;
			Session = session;
		}
	}
}
