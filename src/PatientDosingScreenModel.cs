/*
 * Holds a patient list and one selected patient; both start null.
 */
using System.Collections.Generic;

namespace ElnoLin;

public class PatientDosingScreenModel
{
    public List<Patient> AllPatients { get; set; }
    public Patient SelectedPatient { get; set; }
}
