/*
 * Decides which work order form fields the signed-in user may edit and which must be hidden. It
 * uses the session's role, the order's status and flags, and session form options. Most edit
 * checks combine a shared gate with a per-field role rule. The gate needs a work order to be
 * present and the isEditing callback to return true. The callback runs on every check, so answers
 * follow the page's current mode. Hide checks read form options or the role alone.
 */
using System;
using WorkOrder.Model;

namespace WorkOrder
{
    public class WOPermission
    {
        /// <summary>
        /// May be null, for example when no order is loaded. HasWO guards the checks that must
        /// allow for that.
        /// </summary>
        private Model.WorkOrder CurrentWO { get; }

        private bool HasWO => CurrentWO != null;

        private SessionModel Session { get; }

        /// <summary>
        /// Read through Session.UserInfo on every access, so the session and its user info must be
        /// set whenever any check runs.
        /// </summary>
        private WORole Role => Session.UserInfo.UserType;

        private Func<bool> IsEditing { get; }

        public WOPermission(SessionModel session, Func<bool> isEditing, Model.WorkOrder wo = null)
        {
            Session = session;
            CurrentWO = wo;
            IsEditing = isEditing;
        }

        /// <summary>
        /// A null isEditing callback counts as not editing, so every gated CanEdit property then
        /// returns false.
        /// </summary>
        private bool IsEdit => HasWO && (IsEditing?.Invoke() ?? false);

        public bool CanEditBuilding => IsEdit && EditBuilding();

        public bool CanEditLocation => IsEdit && EditLocation();

        public bool CanEditCategory => IsEdit && EditCategory();

        public bool CanEditPriority => IsEdit && EditPriority();

        public bool CanEditCompletion => IsEdit && EditCompletion();

        public bool CanEditDescription => IsEdit && EditDescription();

        public bool CanEditNotes => IsEdit && EditNotes();

        /// <summary>
        /// Head checks skip the IsEdit gate and never read the work order, so they answer even
        /// outside edit mode.
        /// </summary>
        public bool CanEditWorkerCostHead => EditWorkerCostHead();

        public bool CanEditWorkerCostItem(string workerID) => IsEdit && EditWorkerCostItem(workerID);

        public bool CanEditMaterialCostHead => EditMaterialCostHead();

        public bool CanEditMaterialCostItem => IsEdit && EditMaterialCostItem();

        public bool CanEditEquipment => IsEdit && EditEquipment();

        public bool CanEditSuypplyPart => IsEdit && EditSuypplyPart();

        public bool CanEditInventory => IsEdit && EditInventory();

        /// <summary>
        /// A user is the requester when the order's requester id matches either the id for their
        /// role or their own ID as a string. Workers and supervisors use WorkerID, admins AdminID,
        /// and requesters RequesterID. Other roles, or no order, give false.
        /// </summary>
        public bool IsTheRequester => HasWO ?
            Role switch
            {
                WORole.WORoleWorker => CurrentWO?.Requester?.ID == Session.UserInfo.WorkerID || CurrentWO?.Requester?.ID == Session.UserInfo.ID.ToString(),
                WORole.WORoleAdmin => CurrentWO?.Requester?.ID == Session.UserInfo.AdminID || CurrentWO?.Requester?.ID == Session.UserInfo.ID.ToString(),
                WORole.WORoleSupervisor => CurrentWO?.Requester?.ID == Session.UserInfo.WorkerID || CurrentWO?.Requester?.ID == Session.UserInfo.ID.ToString(),
                WORole.WORoleRequester => CurrentWO?.Requester?.ID == Session.UserInfo.RequesterID || CurrentWO?.Requester?.ID == Session.UserInfo.ID.ToString(),
                _ => false
            } : false;

        /// <summary>
        /// Admins may always edit the building, requesters only while the order is New, and workers
        /// and supervisors never. Location, category and priority follow the same rule.
        /// </summary>
        private bool EditBuilding() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew ? true : false,
            WORole.WORoleSupervisor => false,
            _ => false
        };

        private bool EditLocation() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew ? true : false,
            WORole.WORoleSupervisor => false,
            _ => false
        };

        private bool EditCategory() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew ? true : false,
            WORole.WORoleSupervisor => false,
            _ => false
        };

        private bool EditPriority() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew ? true : false,
            WORole.WORoleSupervisor => false,
            _ => false
        };

        /// <summary>
        /// Completion differs from the other fields: supervisors may edit it on recurring orders.
        /// </summary>
        private bool EditCompletion() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew,
            WORole.WORoleSupervisor => CurrentWO.IsRecurring,
            _ => false
        };

        /// <summary>
        /// Description follows the same rule as the building: admins always, requesters only on New
        /// orders.
        /// </summary>
        private bool EditDescription() => Role switch
        {
            WORole.WORoleWorker => false,
            WORole.WORoleAdmin => true,
            WORole.WORoleRequester => CurrentWO.Status == WOStatus.WOStatusNew,
            WORole.WORoleSupervisor => false,
            _ => false
        };

        /// <summary>
        /// Once editing, every role but requester may edit notes.
        /// </summary>
        private bool EditNotes() => Role switch
        {
            WORole.WORoleRequester => false,
            _ => true
        };

        /// <summary>
        /// Workers and supervisors first need AllowEditWorker for this worker, then hour input or
        /// hour-expense permission. For example, a worker who passes AllowEditWorker but has
        /// neither flag gets false. Admins and other non-requester roles defer to AllowEditStaff,
        /// and requesters always get false.
        /// </summary>
        private bool EditWorkerCostItem(string workerID)
        {
            var canEditWorker = (Role == WORole.WORoleWorker || Role == WORole.WORoleSupervisor) ? Session.UserInfo.AllowEditWorker(workerID, CurrentWO) : true;
            if (Role == WORole.WORoleWorker || Role == WORole.WORoleSupervisor)
            {
                if (canEditWorker == false)
                {
                    return false;
                }
                return Session.UserInfo.AllowWorkerInputHoursWO || Session.UserInfo.AllowAddHourExpenseWO;
            }
            else if (Role != WORole.WORoleRequester)
            {
                return Session.UserInfo.AllowEditStaff(CurrentWO);
            }
            return false;
        }

        private bool EditWorkerCostHead()
        {
            var canEditHead = Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;
            // Supervisors depend on AllowAddWorkersWO, admins always pass, and workers and
            // requesters never do.
            return Role == WORole.WORoleSupervisor ? Session.UserInfo.AllowAddWorkersWO : canEditHead;
        }

        private bool EditMaterialCostItem() => Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;

        private bool EditMaterialCostHead() => Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;

        /// <summary>
        /// Equipment and supply parts also need the order itself to be an equipment order.
        /// </summary>
        private bool EditEquipment() => (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor) && CurrentWO.IsEquipment;

        private bool EditSuypplyPart() => (Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor) && CurrentWO.IsEquipment;

        private bool EditInventory() => Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;

        public bool IsHideBuilding => HideBuilding();

        public bool IsHideLocation => HideLocation();

        public bool IsHideCategory => HideCategory();

        public bool IsHidePriority => HidePriority();

        public bool IsHideDescription => HideDescription();

        public bool IsHideNotes => HideNotes();

        /// <summary>
        /// Completion visibility comes from a session setting, not from the form options the other
        /// fields use.
        /// </summary>
        public bool IsHideCompletion => !Session.IsShowCompletion();

        public bool IsHideEquipment => HideEquipment();

        public bool IsHideInventory => HideInventory();

        public bool IsHideSupplyPart => HideSupplyPart();

        private bool HideBuilding() => !Session.OptsFieldShown(FormOption.OptsBuilding);

        private bool HideLocation() => !Session.OptsFieldShown(FormOption.OptsLocation);

        private bool HideCategory() => !Session.OptsFieldShown(FormOption.OptsCategoryOfRequest);

        private bool HidePriority() => !Session.OptsFieldShown(FormOption.OptsPriority);

        /// <summary>
        /// Description is shown to requesters on New orders and to workers, and hidden for admins
        /// and supervisors. The status is read before the role, so a work order must be present
        /// here.
        /// </summary>
        private bool HideDescription()
        {
            if (CurrentWO.Status == WOStatus.WOStatusNew && Role == WORole.WORoleRequester) return false;
            return Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;
        }

        /// <summary>
        /// Notes use the same rule as the description, with the same need for a loaded order.
        /// </summary>
        private bool HideNotes()
        {
            if (CurrentWO.Status == WOStatus.WOStatusNew && Role == WORole.WORoleRequester) return false;
            return Role == WORole.WORoleAdmin || Role == WORole.WORoleSupervisor;
        }

        /// <summary>
        /// Workers are hidden for requesters and workers, or when the assign-staff form option is
        /// off; materials follow the same pattern with their own option.
        /// </summary>
        private bool HideWorkers() => Role == WORole.WORoleRequester ||
                    Role == WORole.WORoleWorker ||
                    !Session.OptsFieldShown(FormOption.OptsAssignStaff);

        private bool HideMaterials() => Role == WORole.WORoleRequester ||
                    Role == WORole.WORoleWorker ||
                    !Session.OptsFieldShown(FormOption.OptsMaterials);

        /// <summary>
        /// Requesters and workers see equipment only on a loaded equipment order, while admins and
        /// supervisors always see it. The HasWO check keeps a null order from being read.
        /// </summary>
        private bool HideEquipment() => (Role == WORole.WORoleRequester || Role == WORole.WORoleWorker) && !(HasWO && CurrentWO.IsEquipment);

        /// <summary>
        /// Inventory is hidden from requesters and workers regardless of the order.
        /// </summary>
        private bool HideInventory() => Role == WORole.WORoleRequester || Role == WORole.WORoleWorker;

        /// <summary>
        /// Supply parts follow the same visibility rule as equipment.
        /// </summary>
        private bool HideSupplyPart() => (Role == WORole.WORoleRequester || Role == WORole.WORoleWorker) && !(HasWO && CurrentWO.IsEquipment);
    }
}
