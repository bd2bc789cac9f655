/*
 * Drives the facilities tab. Opening it lists the current user's facilities; showing one, from a
 * click, the efficiency dialog or an obstacle's details dialog, draws its polygon, shows the
 * timeline and starts a download of aircraft images. Entity views for aircraft and obstacles are
 * built only after that download finishes, then reconciled on each timeline change against the
 * entities whose facility on the selected date is the viewed one. Edits a view reports are queued
 * as update requests to the web API. The selected date, the collision flag and the one tracked
 * efficiency dialog are state that later views and dialogs take up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Facility.Timeline;
using Systems.Analytics;
using Data;
using Data.Json;
using Data.User;

namespace UserInterface.Tab
{
    public class FacilitiesTabController : TabController
    {
        [SerializeField] private ListBox m_FacilitiesListBox;
        [SerializeField] private GameObject m_FacilityListItem;
        [SerializeField] private PolygonRenderer m_FacilityRenderer;
        [SerializeField] private Transform m_EntityContainer;
        [SerializeField] private Transform m_LabelContainer;
        [SerializeField] private ToggleGroup m_EntityToggleGroup;
        [SerializeField] private ContactPointController m_ContactPointController;
        [SerializeField] private GameObject m_AircraftPrefab;
        [SerializeField] private GameObject m_ObstaclePrefab;
        [SerializeField] private TimelineController m_Timeline;

        /// <summary>
        /// The views RefreshEntityViews matched or created; emptied on every new facility and on
        /// Close.
        /// </summary>
        private List<EntityView> m_EntityViews = new List<EntityView>();
        private UserFacility m_ViewedFacility;
        /// <summary>
        /// Reset by ShowFacility and set only by that facility's download callback; until then
        /// RefreshEntityViews does nothing, so date changes build no views.
        /// </summary>
        private bool m_ImagesReady;
        /// <summary>
        /// Remembered so views created later start with the current collision setting.
        /// </summary>
        private bool m_DetectCollisions;
        /// <summary>
        /// Starts at the current local time and changes only on timeline date changes; new views
        /// and efficiency dialogs start at it.
        /// </summary>
        private DateTime m_SelectedDate = DateTime.Now;
        /// <summary>
        /// At most one efficiency dialog is tracked; opening another closes this one first.
        /// </summary>
        private FacilityEfficiencyDialog m_EfficiencyDialog;

        private void Awake()
        {
            m_FacilitiesListBox.onSelectedItemCB += OnSelect_Facility;
            m_FacilitiesListBox.onRightClickedItemCB += OnRightClick_Facility;
            m_Timeline.onDateChangedCB += OnDateChanged_Timeline;
            m_FacilityRenderer.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Unity's overloaded == treats a destroyed timeline as null, so no unsubscribe is
            // tried on it.
            if (m_Timeline != null)
                m_Timeline.onDateChangedCB -= OnDateChanged_Timeline;
        }

        /// <summary>
        /// Rebuilds the list on every open so it follows the user's current facilities; a facility
        /// already on view stays shown.
        /// </summary>
        public override void Open()
        {
            base.Open();

            m_FacilitiesListBox.Clear();
            foreach (UserFacility userFacility in UserProfile.currentUser.userFacilities)
            {
                // The label joins the name parts with a space, whereas ObstacleView matches
                // obstacle tails against them joined with none.
                ListBoxItem item = ListBoxItem.Create(m_FacilityListItem, userFacility.nameA + " " + userFacility.nameB);
                item.userData = userFacility;
                m_FacilitiesListBox.AddItem(item);
            }
        }

        /// <summary>
        /// Clearing m_ViewedFacility also makes any pending image callback from ShowFacility return
        /// without building views.
        /// </summary>
        public override void Close()
        {
            base.Close();

            DestroyEntityViews();
            m_ViewedFacility = null;
            m_FacilityRenderer.gameObject.SetActive(false);
            m_Timeline.gameObject.SetActive(false);
        }

        /// <summary>
        /// Null is ignored. Old views go first and m_ImagesReady is reset, so no views appear until
        /// this facility's images arrive; showing the same facility again redoes all of it.
        /// </summary>
        public void ShowFacility(UserFacility userFacility)
        {
            if (userFacility == null)
                return;

            DestroyEntityViews();
            m_ViewedFacility = userFacility;
            m_ImagesReady = false;

            m_FacilityRenderer.Initialize(userFacility.GetVertices(), userFacility.GetTriangles(), userFacility.GetUVs(), userFacility.GetTexture());
            m_FacilityRenderer.gameObject.SetActive(true);

            m_Timeline.gameObject.SetActive(true);
            TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.Timeline);
            m_Timeline.SetFacility(userFacility.id);

            List<UserAircraft> aircraft = new List<UserAircraft>(UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(userFacility.id));
            AppData.DownloadPlaneImages(aircraft.ToArray(), () =>
            {
                // A later ShowFacility or Close changes m_ViewedFacility, so a download finishing
                // for a facility no longer shown is dropped here rather than building views for
                // it.
                if (m_ViewedFacility != userFacility)
                    return;

                m_ImagesReady = true;
                RefreshEntityViews();
            });
        }

        private void OnSelect_Facility(ListBoxItem item)
        {
            ShowFacility((UserFacility)item.userData);
        }

        private void OnDateChanged_Timeline(DateTime date)
        {
            // Without Hangar4caster, snapshots are kept by the day (moves at its end), so a day is viewed at its end
            if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
                date = date.Date + new TimeSpan(23, 59, 0);

            m_SelectedDate = date;
            RefreshEntityViews();

            if (m_EfficiencyDialog != null)
                m_EfficiencyDialog.SetSnapshotDate(date);
        }

        /// <summary>
        /// Keeps views whose entity is still in the viewed facility on m_SelectedDate and moves
        /// them to that date, destroys the others, then creates views for entities that have none
        /// yet.
        /// </summary>
        private void RefreshEntityViews()
        {
            if (m_ViewedFacility == null || !m_ImagesReady)
                return;

            List<UserEntity> entities = new List<UserEntity>();
            entities.AddRange(UserProfile.currentUser.userAircraft);
            entities.AddRange(UserProfile.currentUser.userObstacles);
            // An entity whose facility on the selected date is another one drops out here, so its
            // view is destroyed below.
            entities = entities.FindAll(entity => entity.GetFacilityID(m_SelectedDate) == m_ViewedFacility.id);

            // Walking backwards lets RemoveAt run inside the loop without skipping the next view.
            for (int i = m_EntityViews.Count - 1; i >= 0; i--)
            {
                EntityView view = m_EntityViews[i];
                // Remove both tests and strikes off the entity, so after the loop the list holds
                // just the entities still lacking a view.
                if (entities.Remove(view.userEntity))
                {
                    view.SetSnapshotDate(m_SelectedDate);
                }
                else
                {
                    m_EntityViews.RemoveAt(i);
                    Destroy(view.gameObject);
                }
            }

            foreach (UserEntity entity in entities)
            {
                CreateEntityView(entity);
            }
        }

        /// <summary>
        /// Anything not a UserAircraft is cast to UserObstacle, so only those two kinds may be
        /// passed, as RefreshEntityViews does by building its list from exactly those collections.
        /// </summary>
        private void CreateEntityView(UserEntity entity)
        {
            EntityView view;
            if (entity is UserAircraft userAircraft)
            {
                AircraftView aircraftView = Instantiate(m_AircraftPrefab, m_EntityContainer).GetComponent<AircraftView>();
                aircraftView.Initialize(userAircraft, m_SelectedDate, m_ContactPointController, m_LabelContainer);
                view = aircraftView;
            }
            else
            {
                ObstacleView obstacleView = Instantiate(m_ObstaclePrefab, m_EntityContainer).GetComponent<ObstacleView>();
                obstacleView.Initialize((UserObstacle)entity, m_SelectedDate, m_ContactPointController, m_LabelContainer);
                view = obstacleView;
            }

            view.name = entity.tail;
            Toggle toggle = view.GetComponent<Toggle>();
            toggle.group = m_EntityToggleGroup;
            // Sharing one ToggleGroup keeps at most one view's toggle on at a time.
            toggle.onValueChanged.AddListener(view.OnValueChanged_Toggle);

            view.interactable = true;
            // New views take the current collision setting, and the edits they report go to
            // OnChanged_Entity.
            view.detectCollisions = m_DetectCollisions;
            view.onChangedEntityCB += OnChanged_Entity;
            m_EntityViews.Add(view);
        }

        /// <summary>
        /// Unity destroys objects at the end of the frame, but the list is cleared at once so later
        /// refreshes never see these views.
        /// </summary>
        private void DestroyEntityViews()
        {
            foreach (EntityView view in m_EntityViews)
            {
                Destroy(view.gameObject);
            }
            m_EntityViews.Clear();
        }

        /// <summary>
        /// Sends the changed entity alone as an update request through RequestQueue, aircraft and
        /// obstacles to separate endpoints, then clears its event records; an entity of neither
        /// kind is not sent but its records are still cleared.
        /// </summary>
        private void OnChanged_Entity(EntityView view)
        {
            UserEntity entity = view.userEntity;
            if (entity is UserAircraft userAircraft)
            {
                ModifyUserAircraftRequest request = new ModifyUserAircraftRequest(new UserAircraft[] { userAircraft });
                RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", request));
            }
            else if (entity is UserObstacle userObstacle)
            {
                ModifyUserObstacleRequest request = new ModifyUserObstacleRequest(new UserObstacle[] { userObstacle });
                RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", request));
            }
            entity.ClearEventRecords();

            if (view.isActiveAndEnabled)
                view.RefreshColor();
        }

        public void OnValueChanged_DetectCollisions(bool detectCollisions)
        {
            m_DetectCollisions = detectCollisions;
            foreach (EntityView view in m_EntityViews)
            {
                view.detectCollisions = detectCollisions;
            }
        }

        public void OnClick_Efficiency()
        {
            OpenEfficiencyDialog(m_ViewedFacility);
        }

        private void OnRightClick_Facility(ListBoxItem item)
        {
            OpenEfficiencyDialog((UserFacility)item.userData);
        }

        /// <summary>
        /// Null is ignored. The dialog is told whether this facility is the one on view and starts
        /// at m_SelectedDate; its facility choice goes to OnSelectFacility_Efficiency.
        /// </summary>
        private void OpenEfficiencyDialog(UserFacility userFacility)
        {
            if (userFacility == null)
                return;

            if (m_EfficiencyDialog != null)
                m_EfficiencyDialog.Close();

            m_EfficiencyDialog = FacilityEfficiencyDialog.Create(userFacility, userFacility == m_ViewedFacility, m_SelectedDate);
            m_EfficiencyDialog.onSelectFacilityCB += OnSelectFacility_Efficiency;
        }

        /// <summary>
        /// Closes the dialog before showing the chosen facility, whose views ShowFacility rebuilds
        /// once its images are ready.
        /// </summary>
        private void OnSelectFacility_Efficiency(UserFacility userFacility)
        {
            if (m_EfficiencyDialog != null)
                m_EfficiencyDialog.Close();

            ShowFacility(userFacility);
        }
    }
}
