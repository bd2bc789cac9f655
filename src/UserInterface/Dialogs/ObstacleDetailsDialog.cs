/*
 * Edits one obstacle record in place: fields are filled from it, edits are copied back as they
 * happen, and closing queues an update request carrying the record. Dimensions and area are shown
 * in the user's preferred unit. The revenue boxes show what the obstacle earns at the typed rate
 * and at its facility's rate. m_IgnoreValueChange blocks the value-changed handlers while code is
 * writing fields, so their own text writes do not re-enter them. A shared inventory lock in the
 * user's preferences hides revenue until the matching password is entered.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Data.Json;
using Data.User;


namespace UserInterface.Dialogs
{
	public class ObstacleDetailsDialog : Dialog, IPointerUpHandler, IPointerDownHandler
	{
		public delegate void OnSelectFacilityCallback(UserFacility facility);

		[SerializeField]
		private Toggle m_ToggleLocked;
		[SerializeField]
		private Button m_btnOpen;
		[SerializeField]
		private Image m_LockIcon;
		[SerializeField]
		private Sprite m_LockedSprite;
		[SerializeField]
		private Sprite m_UnlockedSprite;
		[SerializeField]
		private InputField m_InputTail, m_InputDescription, m_InputOwner, m_InputNotes;
		[SerializeField]
		private InputField m_InputObstacleRate, m_InputFacilityRate;
		[SerializeField]
		private InputField m_InputObstacleRevenue, m_InputFacilityRevenue;
		[SerializeField]
		private Toggle m_ToggleIncludeInRevenue;
		[SerializeField]
		private Toggle m_ToggleIncludeInEfficiency;
		[SerializeField]
		private InputField[] m_InputDimensions;
		[SerializeField]
		private InputField m_InputArea;

		private UserObstacle m_UserObstacle;//the obstacle we're editing
		private UserObstacle m_OriginalObstacle;//a copy of the obstacle for if we need to revert the changes back
		/// <summary>
		/// Facility whose rate feeds the facility revenue box.
		/// </summary>
		private uint m_CurrentFacilityID;
		/// <summary>
		/// True while code is filling fields; the handlers return at once when it is set.
		/// </summary>
		private bool m_IgnoreValueChange;

		public event OnSelectFacilityCallback onSelectFacilityCB;



		public void Initialize(UserObstacle userObstacle, uint currentFacilityID)
		{
			m_IgnoreValueChange = true;
			m_UserObstacle = userObstacle;
			m_OriginalObstacle = new UserObstacle(userObstacle, true);
			m_CurrentFacilityID = currentFacilityID;

			var unit = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
			float[] dims = userObstacle.Dimensions;
			// One box per dimension, then any extra boxes are blanked; the obstacle must not have
			// more dimensions than there are boxes. For example, 2 dimensions and 3 boxes fill two
			// and clear the third.
			for (int i = 0; i < dims.Length; i++)
			{
				float dimension = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dims[i]);
				m_InputDimensions[i].text = dimension.ToString("N2") + " " + unit;
			}
			for (int i = dims.Length; i < m_InputDimensions.Length; i++)
			{
				m_InputDimensions[i].text = "";
			}
			var area = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userObstacle.GetArea());
			m_InputArea.text = area.ToString("N2") + " sq " + unit;
			m_InputTail.text = userObstacle.tail;
			m_InputDescription.text = userObstacle.description;
			m_InputOwner.text = userObstacle.owner;
			m_InputNotes.text = userObstacle.notes;
			m_ToggleLocked.isOn = m_UserObstacle.isLocked;
			// The Open button is enabled only if some facility's concatenated names equal the tail
			// at this moment.
			m_btnOpen.interactable = GetAssociatedFacility() != null;

			var facility = UserProfile.currentUser.GetUserFacilityByID(currentFacilityID);
			m_InputFacilityRate.text = facility.rate.ToString("N2");
			m_ToggleIncludeInRevenue.isOn = userObstacle.includeInRevenue;
			m_ToggleIncludeInEfficiency.isOn = userObstacle.includeInEfficiency;

			// The guard is lowered before the rate is written, so a value-changed handler on that
			// field is not suppressed and can fill the revenue boxes.
			m_IgnoreValueChange = false;
			m_InputObstacleRate.text = userObstacle.rate.ToString("N2");
		}



		private UserFacility GetAssociatedFacility()
		{
			var facilities = UserProfile.currentUser.userFacilities.ToArray();
			for (int i = 0; i < facilities.Length; i++)
			{
				// Matches when the tail equals nameA followed directly by nameB, e.g. "AB" and
				// "12" match tail "AB12"; the first match wins and null means none.
				if (m_UserObstacle.tail == facilities[i].nameA + facilities[i].nameB)
				{
					return facilities[i];
				}
			}
			return null;
		}

		public void OnValueChanged_Rate()
		{
			if(m_IgnoreValueChange)
			{
				return;
			}
			// Raises the guard while refreshing so revenue text written by Refresh does not fire
			// these handlers again.
			m_IgnoreValueChange = true;
			Refresh();
			SaveLocally();
			m_IgnoreValueChange = false;
		}

		public void OnValueChanged_Actual()
		{
			if(m_IgnoreValueChange)
			{
				return;
			}
			m_IgnoreValueChange = true;
			// Works backwards from a typed revenue to a rate: 1000 over an area of 50 gives a rate
			// of 20.00.
			var area = m_UserObstacle.GetArea();
			decimal actualRev;
			if(!decimal.TryParse(m_InputObstacleRevenue.text, out actualRev))
			{
				// Unparsable revenue falls back to rate times area, which reproduces the stored
				// rate.
				actualRev = (decimal)(m_UserObstacle.rate * area);
			}
			// With zero area, the rate box is left unchanged instead of dividing by zero.
			if(area != 0)
			{
				m_InputObstacleRate.text = (actualRev / (decimal)area).ToString("N2");
			}
			// Refresh then recomputes the revenue boxes from the new rate, and SaveLocally stores
			// that rate on the record.
			Refresh();
			SaveLocally();
			m_IgnoreValueChange = false;
		}

		public void SaveAndRefresh()
		{
			if(m_IgnoreValueChange)
			{
				return;
			}
			// Saving first means GetRevenue below uses the just-typed rate and flags.
			SaveLocally();
			Refresh();
			// Overwrites the box with the saved record's revenue without firing its value-changed
			// event.
			m_InputObstacleRevenue.SetTextWithoutNotify(m_UserObstacle.GetRevenue().ToString("N0"));
		}

		private void Refresh()
		{
			// Excluding the obstacle from revenue blanks and disables all four rate and revenue
			// boxes. When it is included, the locked state blanks the revenue boxes and makes them
			// read-only.
			if(m_ToggleIncludeInRevenue.isOn)
			{
				m_InputObstacleRate.interactable = true;
				m_InputFacilityRate.interactable = true;
				if (UserProfile.currentUser.userPrefs.inventoryLocked)
				{
					m_InputFacilityRevenue.text = "";
					m_InputObstacleRevenue.text = "";
				}
				else
				{
					CalculateObstacleRevenue();
					CalculateFacilityRevenue();
				}
				m_InputFacilityRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
				m_InputObstacleRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
			}
			else
			{
				m_InputObstacleRate.text = "";
				m_InputFacilityRate.text = "";
				m_InputFacilityRevenue.text = "";
				m_InputObstacleRevenue.text = "";

				m_InputObstacleRate.interactable = false;
				m_InputFacilityRate.interactable = false;
				m_InputFacilityRevenue.interactable = false;
				m_InputObstacleRevenue.interactable = false;
			}
			m_LockIcon.sprite = UserProfile.currentUser.userPrefs.inventoryLocked ? m_LockedSprite : m_UnlockedSprite;
		}

		private void CalculateObstacleRevenue()
		{
			decimal obstacleRate;
			if(!decimal.TryParse(m_InputObstacleRate.text, out obstacleRate))
			{
				obstacleRate = (decimal)m_UserObstacle.rate;
			}
			// Works on a copy so the typed rate only affects the displayed figure; an unparsable
			// rate uses the stored one.
			UserObstacle obst = new UserObstacle(m_UserObstacle, true);
			obst.rate = (double)obstacleRate;
			m_InputObstacleRevenue.text = obst.GetRevenue().ToString("N0");
		}

		private void CalculateFacilityRevenue()
		{
			var facility = UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);
			// Same obstacle priced at the facility's rate, again on a copy.
			UserObstacle obst = new UserObstacle(m_UserObstacle, true);
			obst.rate = facility.rate;
			m_InputFacilityRevenue.text = obst.GetRevenue().ToString("N0");
		}

		public void OnClick_Lock()
		{
			// Locking needs no password and is saved immediately; unlocking goes through a
			// password prompt.
			if(!UserProfile.currentUser.userPrefs.inventoryLocked)
			{
				UserProfile.currentUser.userPrefs.inventoryLocked = true;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
			else
			{
				InputDialog.Create("Password Required", "Password", "Submit", "Cancel", (p) =>
				{
					OnPasswordReceived(p);
				});
			}
		}

		void OnPasswordReceived(string password)
		{
			// A cancelled prompt passes null; that, an empty entry or a wrong password leaves the
			// lock on with no message.
			if(string.IsNullOrEmpty(password))
			{
				return;
			}
			if(UserProfile.currentUser.userPrefs.unlockPassword == password)
			{
				UserProfile.currentUser.userPrefs.inventoryLocked = false;
				UserProfile.currentUser.userPrefs.SavePreferences();
				Refresh();
			}
		}

		public void OnClick_Open()
		{
			UserFacility facility = GetAssociatedFacility();
			// The facility can be null when the tail no longer matches any facility.
			onSelectFacilityCB?.Invoke(facility);
		}

		void SaveLocally()
		{
			// A blank tail, description or owner keeps the record's last value, while notes may be
			// cleared; the rate is stored only if the box parses.
			if(!string.IsNullOrEmpty(m_InputTail.text))
			{
				m_UserObstacle.tail = m_InputTail.text;
			}
			if(!string.IsNullOrEmpty(m_InputDescription.text))
			{
				m_UserObstacle.description = m_InputDescription.text;
			}
			if(!string.IsNullOrEmpty(m_InputOwner.text))
			{
				m_UserObstacle.owner = m_InputOwner.text;
			}
			m_UserObstacle.notes = m_InputNotes.text;
			m_UserObstacle.isLocked = m_ToggleLocked.isOn;
			m_UserObstacle.includeInRevenue = m_ToggleIncludeInRevenue.isOn;
			m_UserObstacle.includeInEfficiency = m_ToggleIncludeInEfficiency.isOn;
			decimal obsRate;
			if(decimal.TryParse(m_InputObstacleRate.text, out obsRate))
			{
				m_UserObstacle.rate = (double)obsRate;
			}
		}

		public override void Close()
		{
			// After saving, blank fields take the value held when the dialog opened: a tail
			// changed to one value and then erased ends as the original tail, not the intermediate
			// one. An unparsable rate also reverts.
			SaveLocally();
			if(string.IsNullOrEmpty(m_InputTail.text))
			{
				m_UserObstacle.tail = m_OriginalObstacle.tail;
			}
			if(string.IsNullOrEmpty(m_InputDescription.text))
			{
				m_UserObstacle.description = m_OriginalObstacle.description;
			}
			if(string.IsNullOrEmpty(m_InputOwner.text))
			{
				m_UserObstacle.owner = m_OriginalObstacle.owner;
			}
			decimal obsRate;
			if(!decimal.TryParse(m_InputObstacleRate.text, out obsRate))
			{
				m_UserObstacle.rate = m_OriginalObstacle.rate;
			}

			// The edited record is queued as a one-item update request before the base class
			// closes the dialog.
			ModifyUserObstacleRequest req = new ModifyUserObstacleRequest(new UserObstacle[] { m_UserObstacle });
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", req));
			base.Close();
		}


		public void OnPointerUp(PointerEventData evData)
		{
		}

		public void OnPointerDown(PointerEventData evData)
		{
			// A right click, or a left click with Left Alt or Left Command held, closes the
			// dialog, which also saves and queues the update.
			if(evData.button == PointerEventData.InputButton.Right ||
				(evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftCommand))))
			{
				Close();
			}
		}




		public static ObstacleDetailsDialog Create(UserObstacle userObstacle, uint currentFacilityID, Transform parent = null)
		{
			GameObject prefab = Resources.Load<GameObject>("Dialogs/ObstacleDetailsDialog");
			GameObject obj = Instantiate(prefab);
			// With a parent given, the dialog is reset to the parent's origin at unit scale.
			obj.transform.SetParent(parent);
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			var dialog = obj.GetComponent<ObstacleDetailsDialog>();
			// Initialize dereferences UserProfile.currentUser and the facility with
			// currentFacilityID, so both must exist.
			dialog.Initialize(userObstacle, currentFacilityID);
			return dialog;
		}
	}
}
