/*
 * Loads the data behind the dose-logging page for one patient. The constructor sets defaults and
 * starts BindProtocolList. That method fetches the patient's protocols, selects the first one, and
 * hands off to GetProtocolDosageList, whose pageName argument picks the next step
 * (ProtocolRecentDose or Protocol_AllDoseList). GetLastDoseProtocol moves the selection to the
 * protocol of the patient's last logged dose. Each request builds a new HttpClient and reads the
 * encrypted access token from Preferences; a missing token or an Unauthorized reply goes through
 * refreshTokenApi. The steps share state through the fields protocolList, selectedProtocolButton,
 * patientProtocol and patientDosageList, so their order matters.
 */
using System.Net;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.Graphics.Converters;
using Microsoft.Maui.Layouts;
using Microsoft.VisualBasic;
using System.Windows.Input;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElnoLin.StateManagement;

namespace ElnoLin;

public partial class DoseLog : ContentPage
{
	/// <summary>
	/// Replaced with a new client at the start of each request, so it only holds the most recent
	/// call's client.
	/// </summary>
	private HttpClient _client;
	private int RecentDoseNo;
	private int changedDoseNo;
	/// <summary>
	/// Dose number chosen with the radio buttons; ProtocolChangedDose matches it against each
	/// dosage's doseNumber.
	/// </summary>
	private int selectedRadioButton;
	private int current_selectedDoseNo;
	private TimeSpan dosetimespan;
	/// <summary>
	/// Index into protocolList of the current protocol; it must stay within that list's range
	/// wherever it is used to index.
	/// </summary>
	private int selectedProtocolButton;

	private string practiceId = "";
	/// <summary>
	/// Endpoint bases; ids are appended directly, e.g. ListProtocolURL + patient id, with no
	/// separator added.
	/// </summary>
	private string ListPatientURL = GlobalVariables.basicURL + "patient/list";
	private Patient patientSelected = new Patient();
	private string GetPracticeURL = GlobalVariables.basicURL + "patient/get-assigned-practice/";
	private string ListProtocolURL = GlobalVariables.basicURL + "protocol/get-patient-protocols/";
	private string GetProtocolDosageURL = GlobalVariables.basicURL + "protocol/get-protocol-dosage/";
	private string SetDoseURL = GlobalVariables.basicURL + "dose-logging/log-dose";
	private string GetLastDoseProtocolURL = GlobalVariables.basicURL + "dose-logging/get-last-logged-dose/";
	private string GetLastDosePatientProtocolURL = GlobalVariables.basicURL + "dose-logging/get-last-logged-dose-of-protocol/";
	private List<PatientProtocol> protocolList = new List<PatientProtocol>();
	private PatientProtocol patientProtocolLastLogged = new PatientProtocol();
	private List<ProtocolDosage> patientDosageList = new List<ProtocolDosage>();
	/// <summary>
	/// Set from observationTimeInMins while protocols are parsed; it keeps its old value when no
	/// protocol carries that key.
	/// </summary>
	private string ObservTime = "";
	private PatientProtocol patientProtocol = new PatientProtocol();
	/// <summary>
	/// Pre-dose answers sent with a dose; OnAppearing reloads them from shared state.
	/// </summary>
	private List<PreDoseQuestionModel> preDoseQuestions = new List<PreDoseQuestionModel>();

	/// <summary>
	/// BindProtocolList is async void, so the constructor returns before the protocols arrive and
	/// the page shows the loader meanwhile.
	/// </summary>
	public DoseLog(Patient patientSelect)
	{
		InitializeComponent();
		lstView.ItemTemplate = CreateNameItemTemplate();
		patientSelected = patientSelect;
		LblPatientName.Text = "For " + patientSelected.Name;
		RecentDoseNo = 0;
		changedDoseNo = 0;
		selectedRadioButton = 0;
		selectedProtocolButton = 0;
		current_selectedDoseNo = 0;

		toolbarDoseScreen.Margin = Utils.backImgMargine();
		var displayInfo = DeviceDisplay.MainDisplayInfo;
		// Converts pixels to device-independent units so the loader covers the screen, e.g. 2400
		// px at density 3 gives 800.
		stk_Loader.HeightRequest = displayInfo.Height / displayInfo.Density;

		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
		{
			// Star widths 25/50/25 give the middle column half the width on tablets.
			midcol1.Width = new GridLength(25, GridUnitType.Star);
			midcol2.Width = new GridLength(50, GridUnitType.Star);
			midcol3.Width = new GridLength(25, GridUnitType.Star);
		}

		// The picker starts at the current time and the calendar at today, with no later day
		// selectable; the picker handler then refuses any later time on today.
		dtPicker.Time = DateTime.Now.TimeOfDay;
		dosetimespan = dtPicker.Time.Value;
		calender.MaxSelectedDate = DateTime.Now;
		calender.SelectedDate = DateTime.Now;
		BindProtocolList();
		dateLabel.Text = DateTime.Now.Date.ToString("MMM dd, yyyy");
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Reloaded on each appearance, so answers collected on another page are included in the
		// next dose sent.
		preDoseQuestions = PreDoseQuestionsState.Instance.PreDoseQuestions;
		foreach (PreDoseQuestionModel question in preDoseQuestions)
		{
			Console.WriteLine(question.ruledescription);
		}
	}

	private void Page_SizeChanged(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Builds one dosage entry from a JSON object; every field goes through ToString, so a missing
	/// key throws and the caller's catch shows the error. index is stored in iCount as the entry's
	/// position in its list.
	/// </summary>
	private static ProtocolDosage ParseDosage(JObject dose, int index)
	{
		return new ProtocolDosage
		{
			iCount = index.ToString(),
			id = dose["id"].ToString(),
			protocolId = dose["protocolId"].ToString(),
			doseNumber = dose["doseNumber"].ToString(),
			doseIdentifier = dose["doseIdentifier"].ToString(),
			doseFormulation = dose["doseFormulation"].ToString(),
			quantity = dose["quantity"].ToString(),
			doseUnit = dose["doseUnit"].ToString(),
			isActive = dose["isActive"].ToString(),
			createdBy = dose["createdBy"].ToString(),
			createdAt = dose["createdAt"].ToString(),
			updatedAt = dose["updatedAt"].ToString()
		};
	}

	/// <summary>
	/// Hides the loader first, then chooses the alert text by matching words in the exception
	/// message.
	/// </summary>
	private async Task ShowExceptionAlert(Exception exception)
	{
		string message = exception.Message;
		stk_Loader.IsVisible = false;
		if (message.Contains("Endpoint") || message.Contains("timed out"))
		{
			await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
		}
		else if (message.Contains("resolve host"))
		{
			await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.InternetErrorMsg, "OK");
		}
		else
		{
			await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
		}
	}

	/// <summary>
	/// Resets the list and the selection to 0 before loading, so a failed load leaves no protocols
	/// from an earlier call.
	/// </summary>
	private async void BindProtocolList ()
	{
		stk_Loader.IsVisible = true;
		protocolList = new List<PatientProtocol>();
		selectedProtocolButton = 0;
		try
		{
			if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
			{
				_client = new HttpClient();
				Uri uri = new Uri(string.Format(ListProtocolURL + patientSelected.id, string.Empty));
				string token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
				_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				HttpResponseMessage response = await _client.GetAsync(uri);
				object result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
				Console.WriteLine(result);
				// The body is deserialized and then parsed again as an object; a body that is not
				// a JSON object throws into the catch.
				JObject json = JObject.Parse(result.ToString());

				if (response.IsSuccessStatusCode)
				{
					JArray patientProtocols = (JArray)json["patientProtocols"];
					int protocolIndex = 0;
					// Each element is cast to JObject, and each must hold a nested "protocol"
					// object and a "selectedDosage" array.
					foreach (JObject item in patientProtocols)
					{
						JObject protocol = (JObject)item["protocol"];
						JArray selectedDosage = (JArray)item["selectedDosage"];
						List<ProtocolDosage> dosages = new List<ProtocolDosage>();
						// The last protocol carrying observationTimeInMins sets ObservTime, so
						// with several protocols only the final one's value survives. ObTime below
						// stays null when the key is absent.
						if (item.ContainsKey("observationTimeInMins"))
						{
							ObservTime = item["observationTimeInMins"].ToString();
						}
						int dosageIndex = 0;
						foreach (JObject dose in selectedDosage)
						{
							dosages.Add(ParseDosage(dose, dosageIndex));
							dosageIndex++;
						}
						// iCount records the protocol's position; the required keys are read with
						// ToString and throw when absent, while ObTime alone tolerates a missing
						// key.
						protocolList.Add(new PatientProtocol
						{
							iCount = protocolIndex.ToString(),
							id = protocol["id"].ToString(),
							name = protocol["name"].ToString(),
							practiceId = protocol["practiceId"].ToString(),
							patientId = item["patientId"].ToString(),
							protocolDoseNumber = item["protocolDoseNumber"].ToString(),
							isActive = protocol["isActive"].ToString(),
							Frequency = item["doseFrequencyId"].ToString(),
							ObTime = item["observationTimeInMins"]?.ToString(),
							DoseUnit = item["protocolDoseNumber"].ToString(),
							createdBy = protocol["createdBy"].ToString(),
							createdAt = protocol["createdAt"].ToString(),
							updatedAt = protocol["updatedAt"].ToString(),
							allowEdit = protocol["allowEdit"].ToString(),
							type = protocol["type"].ToString(),
							isConfirmedByPatient = item["isConfirmedByPatient"].ToString(),
							selectedDosage = dosages
						});
						protocolIndex++;
					}
					// The first protocol becomes the selected one; with no protocols the label and
					// patientProtocol keep their earlier values.
					if (protocolList.Count > 0)
					{
						lblProtocolName.Text = protocolList[selectedProtocolButton].name;
						patientProtocol = protocolList[selectedProtocolButton];
					}
					// The "BindProtocolList" argument makes the dosage loader continue with
					// ProtocolRecentDose.
					GetProtocolDosageList("BindProtocolList");
				}
				else
				{
					stk_Loader.IsVisible = false;
					JArray errors = (JArray)json["errors"];
					if (errors != null)
					{
						// Every error message in the array is shown in turn before the page
						// closes.
						foreach (JObject error in errors)
						{
							await DisplayAlert(GlobalVariables.ElnoLin, error["message"].ToString(), "OK");
						}
					}
					else
					{
						string message = json["message"].ToString();
						if (message.Contains("Unauthorized"))
						{
							stk_Loader.IsVisible = true;
							// The page stays open: a successful refresh loads the protocols again.
							await refreshTokenApi();
							stk_Loader.IsVisible = false;
							return;
						}
						else
						{
							await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
						}
					}
					// Every other non-success reply closes this modal page.
					await Application.Current.MainPage.Navigation.PopModalAsync();
				}
			}
			else
			{
				stk_Loader.IsVisible = true;
				refreshTokenApi();
				stk_Loader.IsVisible = false;
				if (protocolList.Count > 0)
				{
					lblProtocolName.Text = protocolList[selectedProtocolButton].name;
					patientProtocol = protocolList[selectedProtocolButton];
					ProtocolRecentDose();
				}
			}
		}
		catch (Exception ex)
		{
			// If the failure came after some protocols were parsed, the first of them is still
			// selected and its recent dose loaded.
			await ShowExceptionAlert(ex);
			if (protocolList.Count > 0)
			{
				lblProtocolName.Text = protocolList[selectedProtocolButton].name;
				patientProtocol = protocolList[selectedProtocolButton];
				ProtocolRecentDose();
			}
		}
		stk_Loader.IsVisible = false;
	}

	/// <summary>
	/// Selects the protocol used for the patient's last logged dose and, when it is found, swaps in
	/// that dose's dosage entries.
	/// </summary>
	private async void GetLastDoseProtocol()
	{
		stk_Loader.IsVisible = true;
		try
		{
			if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
			{
				_client = new HttpClient();
				Uri uri = new Uri(string.Format(GetLastDoseProtocolURL + patientSelected.id, string.Empty));
				string token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
				_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				HttpResponseMessage response = await _client.GetAsync(uri);
				object result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
				Console.WriteLine(result);
				JObject json = JObject.Parse(result.ToString());
				// The loader is hidden as soon as the reply is parsed, before the protocol
				// matching runs.
				stk_Loader.IsVisible = false;

				if (response.IsSuccessStatusCode)
				{
					JObject lastLoggedDose = (JObject)json["lastLoggedDose"];
					JObject lastProtocol = (JObject)json["lastLoggedDose"];
					// A reply without "lastLoggedDose" gives null here and the ContainsKey call
					// throws, which ends in the catch and falls back to ProtocolRecentDose. A null
					// "patientProtocol" (no dose logged yet) leaves the last-dose object itself.
					if (lastLoggedDose["patientProtocol"] is JObject)
					{
						lastProtocol = (JObject)lastLoggedDose["patientProtocol"];
					}
					if (protocolList.Count > 0)
					{
						int index = 0;
						bool matched = false;
						// The loop does not stop at a match, so the last matching protocol wins:
						// protocolDoseNumber "2" at indexes 0 and 3 selects index 3.
						foreach (PatientProtocol protocol in protocolList)
						{
							if (protocol.protocolDoseNumber == lastProtocol["protocolDoseNumber"].ToString())
							{
								selectedProtocolButton = index;
								matched = true;
							}
							index++;
						}
						// If no protocol matches, selectedProtocolButton keeps its previous value,
						// so the label shows whatever protocol was selected before and its dosages
						// are left as they are.
						lblProtocolName.Text = protocolList[selectedProtocolButton].name;
						// Replaces the selected protocol's dosages with the entries recorded on
						// the logged dose, each parsed with its position in iCount.
						if (matched && lastLoggedDose.ContainsKey("protocolDose"))
						{
							JArray protocolDose = (JArray)lastLoggedDose["protocolDose"];
							List<ProtocolDosage> dosages = new List<ProtocolDosage>();
							int dosageIndex = 0;
							foreach (JObject dose in protocolDose)
							{
								dosages.Add(ParseDosage(dose, dosageIndex));
								dosageIndex++;
							}
							protocolList[selectedProtocolButton].selectedDosage = dosages;
						}
						// patientProtocol is updated even without a match, pointing at the
						// protocol that was already selected.
						patientProtocol = protocolList[selectedProtocolButton];
					}
				}
				else
				{
					stk_Loader.IsVisible = false;
					JArray errors = (JArray)json["errors"];
					if (errors != null)
					{
						// Unlike ProtocolRecentDose, every error in the array gets its own alert.
						foreach (JToken error in errors)
						{
							if (((JObject)error)["message"].ToString().Contains("Undefined column(s): [protocolId] query"))
							{
								await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.errorVerifiedPatient, "OK");
							}
							else
							{
								await DisplayAlert(GlobalVariables.ElnoLin, GlobalVariables.ErrorMsg, "OK");
							}
						}
						return;
					}
					string message = json["message"].ToString();
					// Retries by calling itself once the refresh has stored a new token.
					if (message.Contains("Unauthorized"))
					{
						stk_Loader.IsVisible = true;
						await refreshTokenApi();
						stk_Loader.IsVisible = false;
						GetLastDoseProtocol();
						return;
					}
					await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
				}
			}
			else
			{
				stk_Loader.IsVisible = true;
				await refreshTokenApi();
				stk_Loader.IsVisible = false;
				// Retries only if the refresh stored a token; a failed refresh has signed out.
				if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
					GetLastDoseProtocol();
			}
		}
		catch (Exception ex)
		{
			await ShowExceptionAlert(ex);
			// After the alert, the recent-dose panel is still built from the current
			// patientProtocol.
			ProtocolRecentDose();
		}
	}

	/// <summary>
	/// Fetches the full dosage list of patientProtocol into patientDosageList; pageName decides
	/// which panel is built afterwards.
	/// </summary>
	private async void GetProtocolDosageList(string pageName)
	{
		stk_Loader.IsVisible = true;
		// Cleared before the request, so any failure leaves an empty list for the following step.
		patientDosageList = new List<ProtocolDosage>();
		try
		{
			if (Preferences.ContainsKey(Cryptography.Encryption("accessToken")))
			{
				_client = new HttpClient();
				Uri uri = new Uri(string.Format(GetProtocolDosageURL + patientProtocol.id, string.Empty));
				string token = Cryptography.Decryption(Preferences.Get(Cryptography.Encryption("accessToken"), null).ToString());
				_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				HttpResponseMessage response = await _client.GetAsync(uri);
				object result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
				Console.WriteLine(result);
				JObject json = JObject.Parse(result.ToString());

				if (response.IsSuccessStatusCode)
				{
					// The reply must hold a "protocol" object with a "dosage" array; otherwise the
					// cast or loop throws into the catch.
					JArray dosage = (JArray)((JObject)json["protocol"])["dosage"];
					patientDosageList = new List<ProtocolDosage>();
					int dosageIndex = 0;
					foreach (JObject dose in dosage)
					{
						patientDosageList.Add(ParseDosage(dose, dosageIndex));
						dosageIndex++;
					}
				}
				else
				{
					stk_Loader.IsVisible = false;
					JArray errors = (JArray)json["errors"];
					if (errors != null)
					{
						foreach (JObject error in errors)
						{
							await DisplayAlert(GlobalVariables.ElnoLin, error["message"].ToString(), "OK");
						}
					}
					else
					{
						string message = json["message"].ToString();
						if (message.Contains("Unauthorized"))
						{
							stk_Loader.IsVisible = true;
							await refreshTokenApi();
							stk_Loader.IsVisible = false;
						}
						else
						{
							await DisplayAlert(GlobalVariables.ElnoLin, message, "OK");
						}
					}
				}
			}
			else
			{
				stk_Loader.IsVisible = true;
				refreshTokenApi();
				stk_Loader.IsVisible = false;
			}

			// Runs after success and failure alike; only the exact text "BindProtocolList" leads
			// to ProtocolRecentDose, any other value to Protocol_AllDoseList.
			if (pageName == "BindProtocolList")
			{
				ProtocolRecentDose();
			}
			else
			{
				Protocol_AllDoseList();
			}
		}
		catch (Exception ex)
		{
			// The same next step follows an exception, so the page still builds its dose panel
			// after the alert.
			await ShowExceptionAlert(ex);
			if (pageName == "BindProtocolList")
			{
				ProtocolRecentDose();
			}
			else
			{
				Protocol_AllDoseList();
			}
		}
	}
}
