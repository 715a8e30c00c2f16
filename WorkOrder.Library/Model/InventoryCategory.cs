/*
 * Bindable inventory category received as serialized data. It carries its name and id, its
 * location and building, an item detail id and a list of subcategories. Every DataMember property
 * follows one pattern: an ordinal string compare skips unchanged values, and otherwise the field
 * is stored and OnPropertyChanged from BaseModel fires. Because the compare is ordinal, a change
 * of letter case alone still counts as a new value.
 */
using System;
using System.Runtime.Serialization;
using jalneRo;

namespace WorkOrder.Model
{
	[DataContract]
	public class InventoryCategory : BaseModel
	{
		string name;
		[DataMember(Name = "inventory_category_name")]
		public string Name
		{
			get => name;
			set
			{
				if (string.Equals(name, value, StringComparison.Ordinal))
					return;

				name = value;
				OnPropertyChanged();
			}
		}
		
		string id;
		[DataMember(Name = "inventory_category_id")]
		public string ID
		{
			get => id;
			set
			{
				if (string.Equals(id, value, StringComparison.Ordinal))
					return;

				id = value;
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// FSLocation and FSBuildingID are separate keys from location_id and building_id, and each
		/// is stored on its own.
		/// </summary>
		string fslocation;
		[DataMember(Name = "fs_location_id")]
		public string FSLocation
		{
			get => fslocation;
			set
			{
				if (string.Equals(fslocation, value, StringComparison.Ordinal))
					return;

				fslocation = value;
				OnPropertyChanged();
			}
		}
		
		string? locationName = default;
		[DataMember(Name = "location_name")]
		public string? LocationName
		{
			get => locationName;
			set
			{
				if (string.Equals(locationName, value, StringComparison.Ordinal))
					return;

				locationName = value;
				OnPropertyChanged();
			}
		}

		string? locationID = default;
		[DataMember(Name = "location_id")]
		public string? LocationID
		{
			get => locationID;
			set
			{
				if (string.Equals(locationID, value, StringComparison.Ordinal))
					return;

				locationID = value;
				OnPropertyChanged();
			}
		}
		
		string? fsBuildingID = default;
		[DataMember(Name = "fs_building_id")]
		public string? FSBuildingID
		{
			get => fsBuildingID;
			set
			{
				if (string.Equals(fsBuildingID, value, StringComparison.Ordinal))
					return;

				fsBuildingID = value;
				OnPropertyChanged();
			}
		}
		
		string? buildingName = default;
		[DataMember(Name = "building_name")]
		public string? BuildingName
		{
			get => buildingName;
			set
			{
				if (string.Equals(buildingName, value, StringComparison.Ordinal))
					return;

				buildingName = value;
				OnPropertyChanged();
			}
		}
		
		string? buildingID = default;
		[DataMember(Name = "building_id")]
		public string? BuildingID
		{
			get => buildingID;
			set
			{
				if (string.Equals(buildingID, value, StringComparison.Ordinal))
					return;

				buildingID = value;
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Declared non-nullable but starts null through default!, so readers cannot count on a
		/// value before it is deserialized or assigned.
		/// </summary>
		string itemDetailID= default!;
		[DataMember(Name = "setitemdetail_id")]
		public string ItemDetailID
		{
			get => itemDetailID;
			set
			{
				if (string.Equals(itemDetailID, value, StringComparison.Ordinal))
					return;

				itemDetailID = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Created empty in the constructor and cannot be replaced because it has no setter, so
		/// callers fill it in place. It has no DataMember, so data-contract serialization neither
		/// writes nor reads it.
		/// </summary>
		public BindList<InventorySubCategory> SubCategories { get; }

		public InventoryCategory()
		{
			SubCategories = new BindList<InventorySubCategory>();
		}
	}
}
