/*
 * Holds one patient's record as a flat set of string properties, with no behavior, validation or
 * serializer attributes despite the JSON imports. Flags, dates, height and weight are all strings,
 * so callers must parse them themselves. Every property starts as null until it is assigned.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace ElnoLin
{
    public class Patient
    {
        public string PatientId { get; set; }
        public string Name { get; set; }
        public string id { get; set; }
        public string userId { get; set; }
        public string isActive { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string aka { get; set; }
        public string dob { get; set; }
        public string gender { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
        public string imgurl { get; set; }
        public string isVerifiedByPractice { get; set; }
        public string isPalforziaOnlySelection { get; set; }
        public string isEmergencyPlanVerified { get; set; }
        public string isProtocolAssigned { get; set; }
    }
}
