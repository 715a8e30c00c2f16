/*
 * Maps an approver record from the JSON fields firstname, lastname and id. On first read it builds
 * and caches a display name from the two names, unless a name was set directly.
 */
using jalneRo;
using System.Runtime.Serialization;

namespace WorkOrder.Model
{
	[DataContract]
	public class ApproverModel
	{
		private string _firstName, _lastName, _fullName;

		[DataMember(Name = "firstname")]
		public string FirstName
		{
			get => _firstName;
			set => _firstName = value;
		}

		[DataMember(Name = "lastname")]
		public string LastName
		{
			get => _lastName;
			set => _lastName = value;
		}

		[DataMember(Name = "id")]
		public string ID { get; set; }

		public string FullName {
			get
			{
				if (_fullName.IsEmpty())
				{
					// For example, first "X" and last null give "X", and first "X" and last "Y"
					// give "X Y". Once a non-empty name is cached, later changes to the names do
					// not refresh it.
					_fullName = (_firstName.Coalesce("")) + (_lastName.IsEmpty() ? "" : " " + _lastName);
				}
				return _fullName;
			}
			set => _fullName = value;
		}
	}
}
