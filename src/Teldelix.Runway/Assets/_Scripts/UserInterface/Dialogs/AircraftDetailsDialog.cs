/*
 * Shows one aircraft's details for a chosen snapshot date and writes edits straight back into the
 * aircraft object the caller passed in. Initialize fills the fields from the aircraft, its model,
 * its in and out snapshots and its facility. The change handlers then call SaveLocally to copy
 * field text into the aircraft and Refresh to recompute the revenue text from the rates. The
 * m_IgnoreValueChange flag stops the text writes made during a recalculation from running the
 * handlers again. Close saves once more and puts back tail, owner and rate from a copy taken in
 * Initialize when their fields are empty or the rate does not parse.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Data;
using Data.Json;
using Data.User;
using Reko.DateTimePicker;

namespace UserInterface.Dialogs
{
	public class AircraftDetailsDialog : Dialog, IPointerUpHandler, IPointerDownHandler
	{
		[SerializeField] private InputField m_InputTail;
		[SerializeField] private InputField m_InputName;
		[SerializeField] private InputField m_InputOwner;
		[SerializeField] private InputField m_InputNotes;
		[SerializeField] private InputField m_InputInDate;
		[SerializeField] private InputField m_InputInTime;
		[SerializeField] private InputField m_InputOutDate;
		[SerializeField] private InputField m_InputOutTime;
		[SerializeField] private InputField m_InputAircraftRate;
		[SerializeField] private InputField m_InputFacilityRate;
		[SerializeField] private InputField m_InputAircraftRevenue;
		[SerializeField] private InputField m_InputFacilityRevenue;
		[SerializeField] private Toggle m_ToggleChargeForBuffer;
		[SerializeField] private InputField m_InputWingspan;
		[SerializeField] private InputField m_InputBodyLength;
		[SerializeField] private InputField m_InputTailHeight;
		[SerializeField] private InputField m_InputArea;
		[SerializeField] private Toggle m_ToggleFleet;
		[SerializeField] private Button m_BtnLock;
		[SerializeField] private Image m_LockIcon;
		[SerializeField] private Sprite m_LockedSprite;
		[SerializeField] private Sprite m_UnlockedSprite;
		[SerializeField] private Reko.DateTimePicker.DateTimePicker m_InDateTimePicker;
		[SerializeField] private Reko.DateTimePicker.DateTimePicker m_OutDateTimePicker;

		/// <summary>
		/// m_UserAircraft is the caller's object and is changed in place. m_OriginalAircraft is a
		/// new UserAircraft built from it in Initialize, and only Close reads it, to restore tail,
		/// owner and rate.
		/// </summary>
		private UserAircraft m_UserAircraft;
		private UserAircraft m_OriginalAircraft;
		private DateTime m_SnapshotDate;
		/// <summary>
		/// Taken from the snapshot in Initialize and not updated afterwards. Every facility rate
		/// lookup in this dialog uses it.
		/// </summary>
		private uint m_CurrentFacilityID;
		/// <summary>
		/// Set while a handler rewrites field text, so the change events those writes fire return
		/// at once instead of recalculating again.
		/// </summary>
		private bool m_IgnoreValueChange;

		/// <summary>
		/// Must run before any handler, because every handler reads the fields set here; Create
		/// calls it. The in and out snapshots are looked up by the date of the snapshot found for
		/// snapshotDate, not by snapshotDate itself.
		/// </summary>
		public void Initialize(UserAircraft userAircraft, DateTime snapshotDate)
		{
			UserEntitySnapshot snapshot = userAircraft.GetSnapshot(snapshotDate);

			this.m_UserAircraft = userAircraft;
			this.m_OriginalAircraft = new UserAircraft(userAircraft);
			this.m_SnapshotDate = snapshotDate;
			this.m_CurrentFacilityID = snapshot.FacilityID;

			//=== INPUT FIELDS
			string unit = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
			// Model sizes are held in feet and shown in the user's preferred unit with two
			// decimals and group separators.
			m_InputWingspan.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.wingspan).ToString("N2") + " " + unit;
			m_InputBodyLength.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.bodyLength).ToString("N2") + " " + unit;
			m_InputTailHeight.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.tailHeight).ToString("N2") + " " + unit;
			m_InputArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userAircraft.GetArea()).ToString("N2") + " sq " + unit;
			m_InputTail.text = userAircraft.tail;
			m_InputName.text = userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName;
			m_InputOwner.text = userAircraft.owner;
			m_InputNotes.text = userAircraft.notes;

			UserEntitySnapshot dateInSnapshot = this.m_UserAircraft.GetDateInSnapshotForDate(snapshot.date);
			UserEntitySnapshot dateOutSnapshot = this.m_UserAircraft.GetDateOutSnapshotForDate(snapshot.date);
			Debug.Log(dateInSnapshot?.TimeIn);
			Debug.Log(dateOutSnapshot?.TimeOut);
			this.m_InputInDate.text = dateInSnapshot.date.ToString("MM-dd-yy");
			// A missing time shows as "0000". A time of 14:05 shows as "1405", the same four-digit
			// form that SaveLocally reads back through CreateDateTime.
			this.m_InputInTime.text = dateInSnapshot.TimeIn == null ? "0000" : dateInSnapshot.TimeIn.Value.ToString("HHmm");
			// With no out snapshot, both out fields stay blank. SaveLocally reads a blank out date
			// as a request to clear the out date for this snapshot.
			this.m_InputOutDate.text = dateOutSnapshot != null ? dateOutSnapshot.date.ToString("MM-dd-yy") : "";
			this.m_InputOutTime.text = dateOutSnapshot != null ? dateOutSnapshot.TimeOut == null ? "0000" : dateOutSnapshot.TimeOut.Value.ToString("HHmm") : "";
			this.m_ToggleFleet.isOn = userAircraft.inFleet;
			UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);
			m_InputFacilityRate.text = userFacility.rate.ToString("N2");
			// Sets the toggle without raising its change event, so no listener runs while the
			// fields are still being filled.
			m_ToggleChargeForBuffer.SetIsOnWithoutNotify(userAircraft.chargeForBuffer);

			m_InputAircraftRate.text = userAircraft.rate.ToString("N2");
		}

		/// <summary>
		/// The active picker decides which pair of fields is written. If the in picker is not
		/// active, the out fields are written, even when neither picker is open.
		/// </summary>
		public void NewDateTimePicked(DateTime newDate)
		{
			if (m_InDateTimePicker.isActiveAndEnabled)
			{
				m_InputInDate.text = newDate.ToString("MM-dd-yy");
				m_InputInTime.text = newDate.ToString("HHmm");
			}
			else
			{
				m_InputOutDate.text = newDate.ToString("MM-dd-yy");
				m_InputOutTime.text = newDate.ToString("HHmm");
			}
		}

		/// <summary>
		/// Runs when the rate is edited. Refresh turns the typed rate into revenue text, then
		/// SaveLocally stores the rate on the aircraft.
		/// </summary>
		public void OnValueChanged_Rate()
		{
			if (m_IgnoreValueChange)
				return;

			m_IgnoreValueChange = true;
			Refresh();
			SaveLocally();
			m_IgnoreValueChange = false;
		}

		/// <summary>
		/// Works backwards from a typed revenue to a rate per unit of area.
		/// </summary>
		public void OnValueChanged_Actual()
		{
			if (m_IgnoreValueChange)
				return;

			m_IgnoreValueChange = true;
			// When the aircraft is charged for its buffer, the collision buffer is added to both
			// sides of each dimension. For example, a width of 40, a height of 30 and a buffer of
			// 5 give 50 × 40 = 2000, and a revenue of 10,000 then gives a rate of 5.00.
			float width = m_UserAircraft.chargeForBuffer ? m_UserAircraft.GetWidth() + UserProfile.currentUser.userPrefs.collisionBuffer * 2 : m_UserAircraft.GetWidth();
			float height = m_UserAircraft.chargeForBuffer ? m_UserAircraft.GetHeight() + UserProfile.currentUser.userPrefs.collisionBuffer * 2 : m_UserAircraft.GetHeight();
			float area = width * height;
			// Text that does not parse falls back to the aircraft's current revenue. Text in "N0"
			// form such as "10,000" does parse, because the default decimal parse accepts group
			// separators.
			if(!decimal.TryParse(m_InputAircraftRevenue.text, out decimal revenueTotal))
				revenueTotal = m_UserAircraft.GetRevenue();
			m_InputAircraftRate.text = (revenueTotal / (decimal)area).ToString("N2");
			Refresh();
			SaveLocally();
			m_IgnoreValueChange = false;
		}

		/// <summary>
		/// Saves first so that Refresh computes from the new values. The revenue text is then
		/// written without notify, so OnValueChanged_Actual does not turn it back into a rate.
		/// </summary>
		public void SaveAndRefresh()
		{
			if (m_IgnoreValueChange)
				return;

			SaveLocally();
			Refresh();

			m_InputAircraftRevenue.SetTextWithoutNotify(m_UserAircraft.GetRevenue().ToString("N0"));
		}

		/// <summary>
		/// Blanks both revenue fields while the inventory is locked. Editability is reapplied on
		/// every refresh because the lock state or the user's permissions may have changed.
		/// </summary>
		private void Refresh()
		{
			if (UserProfile.currentUser.userPrefs.inventoryLocked)
			{
				m_InputFacilityRevenue.text = "";
				m_InputAircraftRevenue.text = "";
			}
			else
			{
				CalculateAircraftRevenue();
				CalculateFacilityRevenue();
			}

			SetEditable(UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft));
		}

		private void SetEditable(bool canEdit)
		{
			// Passing true includes inactive children, so fields on hidden panels are enabled or
			// disabled as well.
			InputField[] inputFields = GetComponentsInChildren<InputField>(true);
			foreach (InputField inputField in inputFields)
			{
				inputField.interactable = canEdit;
			}

			m_ToggleChargeForBuffer.interactable = canEdit;
			m_ToggleFleet.interactable = canEdit;
			m_BtnLock.interactable = canEdit;

			// Write access alone is not enough for the revenue fields: they also stay read-only
			// while the inventory is locked. The lock icon is updated only on this branch.
			if (canEdit)
			{
				m_InputFacilityRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
				m_InputAircraftRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
				m_LockIcon.sprite = UserProfile.currentUser.userPrefs.inventoryLocked ? m_LockedSprite : m_UnlockedSprite;
			}
		}

		/// <summary>
		/// Takes the rate from the field, or from the aircraft if the text does not parse. It
		/// computes revenue on a new UserAircraft so that the stored rate is left alone until
		/// SaveLocally runs.
		/// </summary>
		private void CalculateAircraftRevenue()
		{
			decimal aircraftRate;
			if (!decimal.TryParse(m_InputAircraftRate.text, out aircraftRate))
				aircraftRate = (decimal)m_UserAircraft.rate;

			UserAircraft calculatedUserAircraft = new UserAircraft(m_UserAircraft);
			calculatedUserAircraft.rate = (double)aircraftRate;
			m_InputAircraftRevenue.text = calculatedUserAircraft.GetRevenue().ToString("N0");
		}

		/// <summary>
		/// Shows what the same aircraft would earn at its facility's rate rather than its own.
		/// </summary>
		private void CalculateFacilityRevenue()
		{
			UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);
			UserAircraft calculatedUserAircraft = new UserAircraft(m_UserAircraft);
			calculatedUserAircraft.rate = userFacility.rate;
			m_InputFacilityRevenue.text = calculatedUserAircraft.GetRevenue().ToString("N0");
		}

		/// <summary>
		/// Locking takes effect at once with no password. Unlocking opens a password prompt, and
		/// the change waits for OnPasswordReceived.
		/// </summary>
		public void OnClick_Lock()
		{
			if (!UserProfile.currentUser.userPrefs.inventoryLocked)
			{
				UserProfile.currentUser.userPrefs.inventoryLocked = true;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
			else
			{
				InputDialog.Create("Password Required", "Password", "Submit", "Cancel", OnPasswordReceived);
			}
		}

		/// <summary>
		/// A cancelled or empty entry is ignored. A wrong password leaves the inventory locked and
		/// shows no message.
		/// </summary>
		private void OnPasswordReceived(string password)
		{
			if (string.IsNullOrEmpty(password))
				return;

			if (UserProfile.currentUser.userPrefs.unlockPassword == password)
			{
				UserProfile.currentUser.userPrefs.inventoryLocked = false;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
		}

		/// <summary>
		/// Copies field text into the aircraft. An empty tail or owner keeps the previous value, an
		/// empty notes field clears the notes, and the rate changes only when its text parses.
		/// </summary>
		private void SaveLocally()
		{
			// Save the tail
			if (!string.IsNullOrEmpty(m_InputTail.text))
				m_UserAircraft.tail = m_InputTail.text;

			// Save the owner
			if (!string.IsNullOrEmpty(m_InputOwner.text))
				m_UserAircraft.owner = m_InputOwner.text;

			// Save the notes
			m_UserAircraft.notes = m_InputNotes.text;

			// Save the Fleet Toggle
			m_UserAircraft.inFleet = m_ToggleFleet.isOn;

			// Save the ChargeForBuffer Toggle
			m_UserAircraft.chargeForBuffer = m_ToggleChargeForBuffer.isOn;

			// Save date in/out
			if (string.IsNullOrEmpty(m_InputOutDate.text))
				m_UserAircraft.SetDateOut(m_SnapshotDate, null);
			// A pair that does not parse gives null. When both dates parse, the in date must be
			// earlier than the out date, otherwise neither is changed and a message is shown. When
			// only one parses, only that one is set.
			DateTime? dtIn = m_UserAircraft.CreateDateTime(m_InputInDate.text, m_InputInTime.text);
			DateTime? dtOut = m_UserAircraft.CreateDateTime(m_InputOutDate.text, m_InputOutTime.text);
			if (dtIn != null && dtOut != null)
			{
				if (dtIn < dtOut)
				{
					m_UserAircraft.SetDateIn(m_SnapshotDate, dtIn.Value);
					m_UserAircraft.SetDateOut(m_SnapshotDate, dtOut.Value);
					Debug.Log($"in: {dtIn.Value}  Out: {dtOut.Value}");
				}
				else
				{
					Debug.Log($"IN: {dtIn.Value}  OUT: {dtOut.Value}");
					InfoDialog.Create($"{AppConstants.infoPrefix}Dates not changed.\n\nOut date must be later than In date.", "OK", null);
				}
			}
			else if (dtIn != null)
			{
				m_UserAircraft.SetDateIn(m_SnapshotDate, dtIn.Value);
			}
			else if (dtOut != null)
			{
				m_UserAircraft.SetDateOut(m_SnapshotDate, dtOut.Value);
			}

			// Save the rate
			if (decimal.TryParse(m_InputAircraftRate.text, out decimal aircraftRate))
				m_UserAircraft.rate = (double)aircraftRate;
		}

		/// <summary>
		/// Saves the fields, then restores any value that SaveLocally could not take from the
		/// fields, before the base class fires its close event and destroys the dialog.
		/// </summary>
		public override void Close()
		{
			SaveLocally();

			if (string.IsNullOrEmpty(m_InputTail.text))
				m_UserAircraft.tail = m_OriginalAircraft.tail;

			if (string.IsNullOrEmpty(m_InputOwner.text))
				m_UserAircraft.owner = m_OriginalAircraft.owner;

			if (!decimal.TryParse(m_InputAircraftRate.text, out decimal aircraftRate))
				m_UserAircraft.rate = m_OriginalAircraft.rate;

			base.Close();
		}

		public void OnPointerUp(PointerEventData evData)
		{
		}

		/// <summary>
		/// A right click, or a left click with either Control key held, closes the dialog and so
		/// also saves it.
		/// </summary>
		public void OnPointerDown(PointerEventData evData)
		{
			// Close the dialog if right click or control+click
			if (evData.button == PointerEventData.InputButton.Right || (evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
				Close();
		}

		/// <summary>
		/// Loads the prefab from Resources, puts it under the given parent with unit scale at the
		/// parent's origin, and initializes it before returning it. A null parent leaves it at the
		/// scene root.
		/// </summary>
		public static AircraftDetailsDialog Create(UserAircraft userAircraft, DateTime snapshotDate, Transform parent = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/AircraftDetailsDialog");
			GameObject instantiatedPrefab = Instantiate(prefab);
			instantiatedPrefab.transform.SetParent(parent);

			instantiatedPrefab.transform.localScale = Vector3.one;
			instantiatedPrefab.transform.localPosition = Vector3.zero;

			AircraftDetailsDialog details = instantiatedPrefab.GetComponent<AircraftDetailsDialog>();
			details.Initialize(userAircraft, snapshotDate);
			return details;
		}
	}
}
