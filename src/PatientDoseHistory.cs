/*
 * Plain data classes for a patient's dose history: each entry holds the dose's date, time,
 * protocol, dose text and an optional list of reactions, and a wrapper class holds the entries.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;

namespace ElnoLin
{
	public class PatientDoseHistory
	{
		public string? doseDate { get; set; }

		public string? doseTime { get; set; }
		public int id { get; set; }
		public int patientId { get; set; }
		public string? skipDoseReasonId { get; set; }
		public string? protocolId { get; set; }

		public string? protocolName { get; set; }
		public string? dose { get; set; }
		public string? quantityAndUnit { get; set; }
		public string? reaction { get; set; }
		public Color backgroundColor { get; set; }
		/// <summary>
		/// Nullable and not initialized, so code reading an entry's reactions must handle null as
		/// well as an empty list.
		/// </summary>
		public List<DoseReaction>? reactionDataList { get; set; }

		public string? comment { get; set; }


	}
	public class PatientDoseHistoryModel
	{
		/// <summary>
		/// No initializer, so this stays null until assigned, despite its non-nullable type.
		/// </summary>
		public List<PatientDoseHistory> DoseHistoryList { get; set; }
	}

	public class DoseReaction
	{
		public string? symptomTime { get; set; }
		public string? symptom { get; set; }
		public string? treatmentTime { get; set; }
		public string? treatment { get; set; }
		public Color backgroundColor { get; set; }
	}
}
