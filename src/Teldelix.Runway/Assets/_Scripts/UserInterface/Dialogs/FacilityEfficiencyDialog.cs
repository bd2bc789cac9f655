/*
 * Shows one facility's door height, dimensions and areas, together with revenues and rates for a
 * snapshot date. The user can edit the notes, the lock flag and the projected rate, and the
 * facility is sent to the web API when the dialog closes. Initialize fills the fixed fields once,
 * and Refresh, run from Update on every frame, recomputes areas and revenues for m_SnapshotDate.
 * While facilities are locked, Refresh also blanks and disables the revenue fields. Close writes
 * the edits into the passed facility and queues an update request before the base close destroys
 * the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Data.Json;
using Data.User;
using Data.Web;
using Data.Web.CommonRequests;

namespace UserInterface.Dialogs
{
	public class FacilityEfficiencyDialog : Dialog, IPointerUpHandler, IPointerDownHandler
	{
		public delegate void OnSelectFacilityCallback(UserFacility facility);

		[SerializeField] private GameObject m_LockedContainer;
		[SerializeField] private Toggle m_ToggleLocked;
		[SerializeField] private Button m_btnOpen;
		[SerializeField] private InputField m_InputName;
		[SerializeField] private InputField m_InputOwner;
		[SerializeField] private InputField m_InputNotes;
		[SerializeField] private InputField m_InputProjectedRate;
		[SerializeField] private InputField m_InputActualRate;
		[SerializeField] private InputField m_InputAircraftRevenue;
		[SerializeField] private InputField m_InputObstacleRevenue;
		[SerializeField] private InputField[] m_InputDimensions;
		[SerializeField] private InputField m_InputDoorHeight;
		[SerializeField] private InputField m_InputTotalArea;
		[SerializeField] private InputField m_InputUsedArea;
		[SerializeField] private InputField m_InputAvailableArea;
		[SerializeField] private Image m_LockIcon;
		[SerializeField] private Sprite m_LockedSprite;
		[SerializeField] private Sprite m_UnlockedSprite;

		/// <summary>
		/// Raised only by OnClick_Open, with the facility shown in this dialog.
		/// </summary>
		public event OnSelectFacilityCallback onSelectFacilityCB;
		private UserFacility m_UserFacility;
		private UserFacility m_OriginalFacility;
		private DateTime m_SnapshotDate;

		public void Initialize(UserFacility userFacility, bool isViewedFacility, DateTime snapshotDate)
		{
			this.m_UserFacility = userFacility;
			this.m_OriginalFacility = new UserFacility(userFacility);
			this.m_SnapshotDate = snapshotDate;

			// Initialize input fields
			m_InputName.text = userFacility.nameA + " " + userFacility.nameB;
			m_InputOwner.text = UserProfile.currentUser.owner;
			m_InputNotes.text = userFacility.notes;
			m_ToggleLocked.isOn = userFacility.isLocked;
			// When this facility is the one already being viewed, the open button is disabled and
			// the lock container is hidden.
			m_btnOpen.interactable = !isViewedFacility;
			m_LockedContainer.SetActive(!isViewedFacility);

			string unit = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();

			// Calculate door height
			UserFacility.Segment.Door[] doors = userFacility.GetDoors();
			if (doors.Length > 0)
			{
				// Uses the door marked as main, or the first door if none is marked. The height is
				// shown without a unit symbol.
				int index = Array.FindIndex(doors, d => d.isMainDoor);
				if (index < 0)
					index = 0;
				m_InputDoorHeight.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(doors[index].height).ToString("N2");
			}
			else
				m_InputDoorHeight.text = "N/A";

			// Calculate total area
			m_InputTotalArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userFacility.GetArea()).ToString("N2") + " sq " + unit;

			// Calculate dimensions
			float[] dimensions = userFacility.GetDimensions();
			// The facility may have fewer dimensions than there are fields, so the remaining
			// fields are cleared.
			for (int i = 0; i < dimensions.Length; i++)
			{
				m_InputDimensions[i].text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimensions[i]).ToString("N2") + " " + unit;
			}
			for (int i = dimensions.Length; i < m_InputDimensions.Length; i++)
			{
				m_InputDimensions[i].text = "";
			}

			// Set rate
			m_InputProjectedRate.text = userFacility.rate.ToString("N2");

			// Fills the revenue and area fields at once, without waiting for the first Update.
			Refresh();
		}

		/// <summary>
		/// Changes the date that the per-frame refresh uses.
		/// </summary>
		public void SetSnapshotDate(DateTime snapshotDate)
		{
			this.m_SnapshotDate = snapshotDate;
			Refresh();
		}

		/// <summary>
		/// Recomputes every frame, so revenue and area changes made elsewhere show without any
		/// explicit call.
		/// </summary>
		private void Update()
		{
			Refresh();
		}

		private void Refresh()
		{
			// Calculate the current efficiency
			CalculateEfficiency(m_SnapshotDate);

			// Show unlocked revenue fields
			if (UserProfile.currentUser.userPrefs.facilitiesLocked)
			{
				m_InputProjectedRate.text = "";
				m_InputActualRate.text = "";
				m_InputAircraftRevenue.text = "";
				m_InputObstacleRevenue.text = "";
				m_LockIcon.sprite = m_LockedSprite;
			}
			else
			{
				m_LockIcon.sprite = m_UnlockedSprite;
			}
			m_InputProjectedRate.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
			m_InputActualRate.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
			m_InputAircraftRevenue.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
			m_InputObstacleRevenue.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
		}

		/// <summary>
		/// The actual rate is total revenue over total area. For example, 1,000 of aircraft revenue
		/// plus 500 of obstacle revenue over an area of 3,000 gives 0.50. Available area is total
		/// area minus the aircraft and obstacle area at the snapshot date.
		/// </summary>
		private void CalculateEfficiency(DateTime snapshotDate)
		{
			float area = m_UserFacility.GetArea();
			float aircraftArea = m_UserFacility.GetAircraftArea(snapshotDate);
			float obstacleArea = m_UserFacility.GetObstacleArea(snapshotDate);
			decimal aircraftRevenue = m_UserFacility.GetAircraftRevenue(snapshotDate);
			decimal obstacleRevenue = m_UserFacility.GetObstacleRevenue(snapshotDate);
			float usedArea = aircraftArea + obstacleArea;
			decimal actualRate = (aircraftRevenue + obstacleRevenue) / (decimal)area;
			string unit = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();

			m_InputActualRate.text = actualRate.ToString("N2");
			m_InputAircraftRevenue.text = aircraftRevenue.ToString("N0");
			m_InputObstacleRevenue.text = obstacleRevenue.ToString("N0");
			m_InputUsedArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(usedArea).ToString("N0") + " sq " + unit;
			m_InputAvailableArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(area - usedArea).ToString("N0") + " sq " + unit;
		}

		/// <summary>
		/// Works like the aircraft dialog's lock, but switches the separate facilitiesLocked
		/// preference.
		/// </summary>
		public void OnClick_Lock()
		{
			if (!UserProfile.currentUser.userPrefs.facilitiesLocked)
			{
				UserProfile.currentUser.userPrefs.facilitiesLocked = true;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
			else
			{
				InputDialog.Create("Password Required", "Password", "Submit", "Cancel", OnPasswordReceived);
			}
		}

		/// <summary>
		/// An empty entry or a wrong password leaves facilities locked, with no message.
		/// </summary>
		private void OnPasswordReceived(string password)
		{
			if (string.IsNullOrEmpty(password))
				return;

			if (UserProfile.currentUser.userPrefs.unlockPassword == password)
			{
				UserProfile.currentUser.userPrefs.facilitiesLocked = false;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
		}

		/// <summary>
		/// Leaves the dialog open; any closing is up to the handler.
		/// </summary>
		public void OnClick_Open()
		{
			onSelectFacilityCB?.Invoke(m_UserFacility);
		}

		public override void Close()
		{
			// Save the notes
			m_UserFacility.notes = m_InputNotes.text;
			// Save the lock toggle
			m_UserFacility.isLocked = m_ToggleLocked.isOn;
			// Save the rate
			if (!double.TryParse(m_InputProjectedRate.text, out m_UserFacility.rate))
				m_UserFacility.rate = m_OriginalFacility.rate;

			// Send the updated facility to the API to save...
			ModifyUserFacilityRequest request = new ModifyUserFacilityRequest(new []{m_UserFacility});
			// The request is only queued. The dialog is destroyed straight after, whether or not
			// the request succeeds.
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateFacility.php", request));

			base.Close();
		}

		public void OnPointerUp(PointerEventData evData)
		{
		}

		/// <summary>
		/// A right click, or a left click with either Control key held, closes the dialog, and
		/// Close saves and sends the facility.
		/// </summary>
		public void OnPointerDown(PointerEventData evData)
		{
			// Close the dialog if right click or control+click
			if (evData.button == PointerEventData.InputButton.Right || (evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
				Close();
		}

		/// <summary>
		/// Loads the "EfficiencyDialog" prefab, puts it under the parent with unit scale at the
		/// parent's origin, and initializes it before returning it.
		/// </summary>
		public static FacilityEfficiencyDialog Create(UserFacility userFacility, bool isViewedFacility, DateTime snapshotDate, Transform parent = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/EfficiencyDialog");
			GameObject instantiatedPrefab = Instantiate(prefab);
			instantiatedPrefab.transform.SetParent(parent);

			instantiatedPrefab.transform.localScale = Vector3.one;
			instantiatedPrefab.transform.localPosition = Vector3.zero;

			FacilityEfficiencyDialog dialog = instantiatedPrefab.GetComponent<FacilityEfficiencyDialog>();
			dialog.Initialize(userFacility, isViewedFacility, snapshotDate);
			return dialog;
		}
	}
}
