/*
 * Pushes a view model's pending work-order edits to the data service in a fixed order: main
 * record, equipment/occurrence/parts, notifications, inventory, then the file. Each step is gated
 * by its dirty flag, and the middle three also by AllowAdminSpvUpdate. Any successful save sets
 * needLoadWo, so the work order is refetched from the server; otherwise a clone of CurrentWO is
 * returned. The result is a WOUpdate. An exception yields a false status carrying the message, and
 * the loading flags are cleared on both paths.
 */
using System;
using System.Threading.Tasks;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder
{
	/// <summary>
	/// Status true only means the sequence finished without throwing, not that every save
	/// succeeded; when Status is false, WO is null.
	/// </summary>
	public struct WOUpdate
	{
		public bool Status { get; }
		public Model.WorkOrder WO { get; }
		public string Message { get; }
		public WOUpdate(bool status, Model.WorkOrder wo, string message)
		{
			Status = status;
			WO = wo;
			Message = message;
		}
	}
	public static class WOUpdateTrait
	{
		public static async Task<WOUpdate> UpdateWOApi(this IWOUpdateTrait vm, Model.WorkOrder wo, SessionModel Session)
		{
			try
			{
				vm.IsLoading = true;
				// save updated WO detail
				var woID = wo?.ID;
				var needLoadWo = false;

				#region SaveWO
				// Runs for flagged edits or a pending file removal. Success is recognised only by
				// a workorder_id key in the returned result.
				if (vm.IsUpdated || wo.WOFileDeleted)
				{
					jalneRo.AppExtensions.DebugPrint("Updating WO...");
					var updateResult = await vm.DataService.UpdateWorkOrder(wo, Session, true, wo.WOFileDeleted);
					if(updateResult.ContainsKey("workorder_id"))
					{
						needLoadWo = true;
						jalneRo.AppExtensions.DebugPrint("Updating WO Success");
					}
					else
					{
						jalneRo.AppExtensions.DebugPrint($"Updating WO failed: {updateResult.ToString()}");
					}
				}
				#endregion

				#region OccurentEquipmentSparepart
				if (vm.AllowAdminSpvUpdate)
				{
					if (vm.EquipmentUpdated || vm.OccurrenceUpdated || vm.SupplyPartUpdated)
					{
						jalneRo.AppExtensions.DebugPrint("Updating Reccurring...");
						var occurrenceUpdate = await vm.DataService.SaveOccurrence(wo, isComplete: false, false, Session);
						if (occurrenceUpdate.IsSuccess && occurrenceUpdate.Data["status"] as string == "sucess")
						{
							jalneRo.AppExtensions.DebugPrint("Updating Reccurring Success");
							needLoadWo = true;
						}
						else
						{
							jalneRo.AppExtensions.DebugPrint("Updating Reccurring failed: " + occurrenceUpdate.Message);
						}
						// These flags are cleared even after a failed save, so that save is not
						// repeated on the next call unless the data is flagged again.
						vm.EquipmentUpdated = vm.OccurrenceUpdated = vm.SupplyPartUpdated = false;
					}
				}
				#endregion

				#region saveNotifications
				if (vm.NotificationUpdated && vm.AllowAdminSpvUpdate)
				{
					jalneRo.AppExtensions.DebugPrint("Updating Notification");
					var saveNotification = await vm.DataService.SaveWorkOrderNotification(wo.Notifications, woID, Session);
					if (saveNotification.IsSuccess)
					{
						needLoadWo = true;
						jalneRo.AppExtensions.DebugPrint("Updating Notification Success");
					}
					else
						jalneRo.AppExtensions.DebugPrint("Updating Notification failed: " + saveNotification.Message);
					// Cleared regardless of outcome, like the flags above.
					vm.NotificationUpdated = false;
				}
				#endregion

				#region savewoinventory
				if (vm.InventoryUpdated && vm.AllowAdminSpvUpdate)
				{
					jalneRo.AppExtensions.DebugPrint("Updating Inventory...");
					var savewoinvetorycall = await vm.DataService.SaveWorkOrderInventories(woID, wo.Inventory, Session);
					if (!savewoinvetorycall.IsSuccess)
                    {
						vm.ShowMessage(savewoinvetorycall.Message);
						jalneRo.AppExtensions.DebugPrint($"Updating Inventory Failed: {savewoinvetorycall.Message}");
					}
                    else
                    {
						jalneRo.AppExtensions.DebugPrint("Updating Inventory Success");
						needLoadWo = true;
                    }
					vm.InventoryUpdated = false;
				}
				#endregion

				#region SaveWOFile
				// FileUpdated is left unchanged here; only FilePath is cleared on a successful
				// upload.
				if (vm.FileUpdated)
				{
					jalneRo.AppExtensions.DebugPrint("Updating File...");
					var woFileUploaded = await vm.UpdateWOFile(woID);
					if (woFileUploaded)
					{
						vm.FilePath = null;
						needLoadWo = true;
						jalneRo.AppExtensions.DebugPrint("Updating File Success");
					}
					else
					{
						vm.ShowMessage("Failed while uploading image.", "Error");
						jalneRo.AppExtensions.DebugPrint("Updating File failed");
					}
				}
				#endregion

				// Refetching picks up server-side changes from the saves above; without any
				// successful save, a local clone is enough.
				var newWo = needLoadWo ? await vm.DataService.GetWorkOrderByID(woID, Session) : vm.CurrentWO.CloneWO();
				// retain the Fs permit in application
				if (needLoadWo)
					newWo.FSPermit = vm.SavedFSPermit;

				vm.IsUpdated = false;
				// The supply list is replaced only when the fetch succeeds and HasSupplyPart is
				// true; an empty result just clears it.
				if (vm.AllowAdminSpvUpdate)
				{
					var newSupply = await vm.DataService.GetSupplyAndParts(woID, Session);
					if (newSupply.IsSuccess && vm.HasSupplyPart)
					{
						newWo.SupplyAndParts.Clear();
						if (!newSupply.Data.IsEmpty)
							newWo.SupplyAndParts.AddRange(newSupply.Data);
						newWo.SupplyPartUpdated = true;
					}
				}
				else
				{
					// Without admin/supervisor rights nothing is fetched, yet SupplyPartUpdated is
					// still set.
					newWo.SupplyPartUpdated = true;
				}

				vm.IsUpdating = false;
				vm.IsLoading = false;

				return new WOUpdate(true, newWo, default);
			}
			catch (Exception ex)
			{
				ex.PrintStackTrace();
				vm.IsUpdating = false;
				vm.IsLoading = false;
				return new WOUpdate(false, default, ex.Message);
			}
		}
	}
}
