/*
 * SetData copies a work order's notification values and recipient IDs into local properties.
 * AddSendTo lets the user pick admin recipients from a list fetched once and cached. SaveCommand
 * packs the properties into a NotificationModel, passes it to the callback given through
 * SetCallback, then closes the page. One list of recipient IDs is shared by the picker's
 * preselection, the summary text and the saved model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using jalneRo;
using jalneRo.Forms;
using ReactiveUI.Fody.Helpers;
using jalneRo.Delegates;
using jalneRo.Model;
using WorkOrder.Model;
using Xamarin.Forms;
using WorkOrder.Delegates;

namespace WorkOrder.ViewModel
{
    public class WONotificationPageVM : WOViewModel
    {
        #region Properties

        private WorkOrder.Model.WorkOrder workOrder;
        private int? assignedNotifDays;
        private int? daysBeforeOccurrence;
        private string otherRecipients;
        private bool notifyMe;
        private string sendTo;
        /// <summary>
        /// Display text only; the IDs it names are kept in SendToIds.
        /// </summary>
        private string anotherAdmin;
        /// <summary>
        /// Null means the list has not been fetched yet. Once it is set, even to an empty
        /// dictionary, AddSendTo stops fetching.
        /// </summary>
        private Dictionary<string, string> adminList;
        private Action<NotificationModel> callback;

        WorkOrder.Model.WorkOrder WorkOrder {
            get => workOrder;
            set {
                // Like the other setters here, it returns early on an equal value, so bindings get
                // no change event.
                if (Equals(workOrder, value))
                    return;
                workOrder = value;
                OnPropertyChanged(nameof(WorkOrder));
            }
        }

        [Reactive] public int? AssignedNotifDays {
            get => assignedNotifDays;
            set {
                // Nullable.Equals treats two nulls as equal and null as unequal to any number.
                if (Nullable.Equals(AssignedNotifDays, value))
                    return;
                assignedNotifDays = value;
                OnPropertyChanged(nameof(AssignedNotifDays));
            }
        }

        [Reactive] public int? DaysBeforeOccurrence {
            get => daysBeforeOccurrence;
            set {
                if (Nullable.Equals(DaysBeforeOccurrence, value))
                    return;
                daysBeforeOccurrence = value;
                OnPropertyChanged(nameof(DaysBeforeOccurrence));
            }
        }
        [Reactive] public string OtherRecipients {
            get => otherRecipients;
            set {
                // The comparison is ordinal, so a change of letter case alone counts as a change.
                if (string.Equals(otherRecipients, value, StringComparison.Ordinal))
                    return;
                otherRecipients = value;
                OnPropertyChanged(nameof(OtherRecipients));
            }
        }

        [Reactive] public bool NotifyMe {
            get => notifyMe;
            set {
                if (notifyMe == value)
                    return;
                notifyMe = value;
                OnPropertyChanged(nameof(NotifyMe));
            }
        }

        [Reactive] public string SendTO {
            get => sendTo;
            set {
                if (string.Equals(sendTo, value, StringComparison.Ordinal))
                    return;
                sendTo = value;
                OnPropertyChanged(nameof(SendTO));
            }
        }

        [Reactive] public string AnotherAdmin {
            get => anotherAdmin;
            set {
                if (string.Equals(anotherAdmin, value, StringComparison.Ordinal))
                    return;
                anotherAdmin = value;
                OnPropertyChanged(nameof(AnotherAdmin));
            }
        }

        /// <summary>
        /// This list is only cleared and refilled, never replaced, so SaveCommand hands this same
        /// list object to the model rather than a copy.
        /// </summary>
        private List<string> SendToIds { get; }
        
        private Dictionary<string, string> AdminList {
            get => adminList;
            set {
                if (Equals(AdminList, value))
                    return;
                adminList = value;
                OnPropertyChanged(nameof(AdminList));
            }
        }

        /// <summary>
        /// The bool picks the mode. True puts the picked names into AnotherAdmin; false puts the
        /// count into SendTO. Both modes replace SendToIds.
        /// </summary>
        public ICommand AddSendTo => new Command<bool>(async(admin) => {
            var page = new SelectionPage(true);
            page.SetData("Send To",
                (selected) => {
                    // A null selection leaves the IDs and texts as they were.
                    if (selected == null)
                        return;

                    if (admin) {
                        // The picker opens with the current IDs already selected, so its
                        // selection replaces them rather than being added again.
                        SendToIds.Clear();
                        SendToIds.AddRange(selected?.Select(fields => fields.ID)
                                                   .ToList());
                        // AnotherAdmin shows the selection's names, comma-joined.
                        AnotherAdmin = selected?.Select(item => item.Text)
                                                .ToList()
                                                .Joined(",");

                        // Admin mode returns here, so SendTO keeps its earlier count even though
                        // SendToIds changed.
                        return;
                    }

                    // In normal mode the whole recipient set is replaced by the new selection.
                    SendToIds.Clear();
                    SendToIds.AddRange(selected?.Select(fields => fields.ID)
                                               .ToList());
                    // Summary text, e.g. 1 ID gives "1 recipient" and 3 give "3 recipients"; none
                    // gives null.
                    SendTO = SendToIds.IsEmpty() ? null :
                                         $"{SendToIds.Count} recipient{(SendToIds.Count > 1 ? "s" : "")}";
                },
                async (reload, load) => {
                    // The admin list is fetched once and cached; later opens build the choices
                    // from the cache.
                    if (AdminList != null) {
                        var list = new BindList<SelectionModel>();
                        foreach (var item in AdminList) {
                            list.Add(new SelectionModel {
                                ID = item.Key,
                                Text = item.Value,
                                IsSelected = SendToIds?.Contains(item.Key) ?? false
                            });
                        }

                        // load gets the rows with the current IDs marked, so the picker opens with
                        // them already selected.
                        load(list);

                        return;
                    }

                    // The rows reach the picker through load from inside the reply callback, not
                    // through the awaited task.
                    await DataService.GetAdminList(
                        (s, d, m) => {
                            // A null result is cached as an empty dictionary, so the picker shows
                            // no choices and there is no fetch on later opens.
                            AdminList = d ?? new Dictionary<string, string>();

                            var list = new BindList<SelectionModel>();
                            foreach (var item in AdminList) {
                                list.Add(new SelectionModel {
                                    ID = item.Key,
                                    Text = item.Value,
                                    IsSelected = SendToIds?.Contains(item.Key) ?? false
                                });
                            }

                            load(list);
                        },
                        Session).ConfigureAwait(false);
                });

            await PageService.PushAsync(page);
        });

        #endregion


        public WONotificationPageVM() {
            SendToIds = new List<string>();
        }

        /// <summary>
        /// Expects wo to be non-null; its NotificationIds are copied into the recipient list,
        /// replacing any earlier ones.
        /// </summary>
        public void SetData(WorkOrder.Model.WorkOrder wo) {
            Title = "Notification";

            WorkOrder = wo;

            SendToIds.Clear();
            SendToIds.AddRange(WorkOrder.NotificationIds);
            if (WorkOrder.Notifications != null) {
                // Day counts of zero or less fall back to 1, so a stored 0 or -2 is shown as 1.
                DaysBeforeOccurrence = WorkOrder.Notifications.BeforeNextOccurrence <= 0 ? 1 : WorkOrder.Notifications.BeforeNextOccurrence;
                AssignedNotifDays = WorkOrder.Notifications.AssignedNotifDays <= 0 ? 1 : WorkOrder.Notifications.AssignedNotifDays;
                NotifyMe = WorkOrder.Notifications.NotifyMe;
            } else {
                DaysBeforeOccurrence = 1;
                AssignedNotifDays = 1;
                NotifyMe = false;
            }

            // With no stored notifications this is null, so the other-recipients text starts
            // empty.
            OtherRecipients = WorkOrder.Notifications?.OtherRecipient;
            // Uses the same summary format as the picker so the label matches after load.
            SendTO = SendToIds.IsEmpty() ? null :
                                 $"{SendToIds.Count} recipient{(SendToIds.Count > 1 ? "s" : "")}";
        }


        public void SetCallback(Action<NotificationModel> callback) {
            Callback = callback;
        }

        Action<NotificationModel> Callback {
            get => callback;
            set {
                if (Equals(Callback, value))
                    return;
                callback = value;
                OnPropertyChanged(nameof(Callback));
            }
        }


        public ICommand SaveCommand => new Command(async () => {
                                       // At least one recipient is required, either a picked ID or
                                       // other recipient text.
                                       if (SendToIds.IsEmpty() && OtherRecipients.IsEmpty()) {
                                           ShowMessage("Please select at least one recipient.");

                                           return;
                                       }

                                       // Null day counts are saved as 1.
                                       var m = new NotificationModel {
                                           BeforeNextOccurrence = DaysBeforeOccurrence ?? 1,
                                           AssignedNotifDays = AssignedNotifDays ?? 1,
                                           NotifyMe = NotifyMe,
                                           OtherRecipient = OtherRecipients,
                                           SendToIDs = SendToIds
                                       };

                                       // The callback runs before the page closes; with no
                                       // callback set the page still closes.
                                       Callback?.Invoke(m);
                                       await PageService.PopAsync();
                                   });

        /// <summary>
        /// Repeats the SaveCommand steps.
        /// </summary>
        async void SaveCommandClick() {
            if (SendToIds.IsEmpty() && OtherRecipients.IsEmpty()) {
                ShowMessage("Please select at least one recipient.");

                return;
            }

            var m = new NotificationModel {
                BeforeNextOccurrence = DaysBeforeOccurrence ?? 1,
                AssignedNotifDays = AssignedNotifDays ?? 1,
                NotifyMe = NotifyMe,
                OtherRecipient = OtherRecipients,
                SendToIDs = SendToIds
            };

            Callback?.Invoke(m);
            await PageService.PopAsync();
        }
    }
}
