/*
 * Permit details for a work order. Because the constructor is private, instances come only from
 * two factories. InitWithError records an error message, and Init fills in the client, permit
 * number, event name and event times. Every instance starts with an empty equipment list.
 * FSEquipment is a plain mutable record for one equipment line.
 */
using System;
using System.Globalization;
using jalneRo;

namespace WorkOrder.Model {
    public class PermitModel {
        private PermitModel() {
            Equipments = new BindList<FSEquipment>();
        }

        public bool IsError { get; private set; }
        public string Message { get; private set; }

        public string ClientName { get; private set; }
        public string PermitNumber { get; private set; }
        public string EventName { get; private set; }
        public DateTime EventStart { get; private set; }
        public DateTime EventEnd { get; private set; }
        public BindList<FSEquipment> Equipments { get; private set; }

        /// <summary>
        /// Error results carry only the message; the other properties keep their defaults and
        /// Equipments stays empty.
        /// </summary>
        public static PermitModel InitWithError(string message) {
            return new PermitModel {
                IsError = true,
                Message = message
            };
        }
        public static PermitModel Init(string clientName, string permitNum, string eventName, string eventStart, string eventEnd) {
            // Times must match "HH:mm:ss" exactly, e.g. "14:30:00". Other text throws
            // FormatException and null throws ArgumentNullException. Since the format has no date
            // part, the parsed value takes the current date.
            var start = DateTime.ParseExact(eventStart, "HH:mm:ss", CultureInfo.InvariantCulture);
            var end = DateTime.ParseExact(eventEnd, "HH:mm:ss", CultureInfo.InvariantCulture);
            return new PermitModel {
                IsError = false,
                ClientName = clientName,
                PermitNumber = permitNum,
                EventName = eventName,
                EventStart = start,
                EventEnd = end
            };
        }
    }

    /// <summary>
    /// Mutable equipment line. Quantity and Rate are doubles, Units is an integer, and UpdatedOn is
    /// kept as text.
    /// </summary>
    public class FSEquipment {
        public string ID { get; set; }
        public string EventId { get; set; }
        public string Name { get; set; }
        public string EquipmentId { get; set; }
        public double Quantity { get; set; }
        public int Units { get; set; }
        public double Rate { get; set; }
        public double TaxRate { get; set; }
        public double Amount { get; set; }
        public string TypeOfUseId { get; set; }
        public string InvoiceId { get; set; }
        public bool Deleted { get; set; }
        public string UpdatedById { get; set; }
        public string UpdatedOn { get; set; }
        public string AccountCodeId { get; set; }
        public bool QuantityCustomized { get; set; }
        public bool RateCustomized { get; set; }
        public bool IsDedicated { get; set; }
    }

}
