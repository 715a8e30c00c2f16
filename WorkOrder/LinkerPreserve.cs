using System;
using WorkOrder.Services;

namespace WorkOrder
{

	/// <summary>
	/// This class is used to preserve the required <see cref="T:System.Type"/> information.
	/// </summary>
	public static class LinkerPreserve
	{
		/// <summary>
		/// Referencing each type's name keeps the linker from stripping these types.
		/// </summary>
		static LinkerPreserve()
		{
			_ = typeof(WOPageService).FullName;
			_ = typeof(DataService).FullName;
			_ = typeof(DBServices).FullName;
		}
	}
}
