/*
 * Groups a patient list with one selected patient. Nothing enforces that the selection belongs to
 * the list.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace ElnoLin
{
    public class PatientModel
    {
        public  List<Patient> AllPatients { get; set; }
        public Patient SelectedPatient { get; set; }
    }
}
