/*
 * Defines two data holders with no behavior: a protocol record whose properties are all strings
 * and that carries a list of dose entries, and the dose entry type itself. Counts, flags and
 * timestamps are stored as strings, so any parsing or validation is left to the code that reads
 * them.
 */
using System.Collections.Generic;

namespace ElnoLin {
    public class PatientProtocol {
        public string iCount { get; set; }
        public string id { get; set; }
        public string FoodName { get; set; }
        public string ProtocolName { get; set; }
        public string Formula { get; set; }
        public string Quantity { get; set; }
        public string DoseUnit { get; set; }
        public string Frequency { get; set; }
        public string ObTime { get; set; }
        public string Description { get; set; }
        public string patientId { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
        public string name { get; set; }
        public string practiceId { get; set; }
        public string isActive { get; set; }
        public string createdBy { get; set; }
        public string allowEdit { get; set; }
        public string type { get; set; }
        public string protocolDoseNumber { get; set; }
        public string isConfirmedByPatient { get; set; }

        /// <summary>
        /// This list has no initializer, so it stays null until assigned and callers must check it
        /// before iterating.
        /// </summary>
        public List<ProtocolDosage> selectedDosage { get; set; }
        /// <summary>
        /// This is a plain field rather than a property, and it holds the null character '\0' until
        /// set. Being internal, it cannot be seen outside this assembly.
        /// </summary>
        internal char lastLoggedNonManualDose;
    }

    public class ProtocolDosage {
        public string iCount { get; set; }
        public string id { get; set; }
        public string protocolId { get; set; }
        public string doseNumber { get; set; }
        public string doseIdentifier { get; set; }
        public string doseFormulation { get; set; }
        public string quantity { get; set; }
        public string doseUnit { get; set; }
        public string isActive { get; set; }
        public string createdBy { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
    }
}
