using System.Linq;
using jalneRo;
using jalneRo.Model;

namespace WorkOrder.Model
{
    /// <summary>
    /// A person on a work order (requester, worker, approver), built from the reply's fields.
    /// </summary>
    public class StaffModel
    {
        public string ID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string OfficePhone { get; set; }
        public SelectionModel UserType { get; set; }

        public string FullName => string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(arg => arg.IsNotEmpty()));
    }
}
