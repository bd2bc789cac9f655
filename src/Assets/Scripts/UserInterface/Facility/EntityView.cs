using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UserInterface.Generic;
using Systems.Analytics;
using UserInterface.Dialogs;
using UserInterface.Tab;
using Data.Json;
using Data.User;
using System.Linq;

namespace UserInterface.Facility
{
    /// <summary>
    /// Abstract base for a facility entity that can be selected, dragged and rotated. It expects a
    /// Toggle, a RectTransform and a PolygonRenderer on the same GameObject, and InitializeEntity
    /// must run before Update, because nearly every member uses the references set there.
    /// </summary>
    public abstract class EntityView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        [SerializeField]
        public float m_CollisionLineThickness = 3f;
        /// <summary>
        /// Minimum seconds between keyboard movement steps. At 0.1 that allows at most 10 one-unit
        /// steps per second.
        /// </summary>
        private float m_MovingRate = 0.1f;

        [SerializeField]
        private LineRendererUI m_CollisionOutline = null;
        [SerializeField]
        private Transform m_LabelTransform = null;
        [SerializeField]
        protected TextMeshProUGUI m_txtLabel = null;
        
        private FacilitiesTabController m_facilitiesTabController = null;

        protected PolygonRenderer m_EntityRenderer = null;

        private ContactPointController m_ContactPointController = null;

        protected Transform m_LabelContainer = null;

        private Dialog m_DetailsDialog = null;

        protected abstract Dialog OpenDetailsDialog();

        private bool m_IsUserRotating = false;
        private float m_DragStartRotation = 0f;
        private Vector2 m_DragStartPosition = Vector2.zero;

        private bool m_IsUserMoving = false;
        /// <summary>
        /// Seconds left before a keyboard-driven drag is ended. It is reset to 1 on every keyboard
        /// step.
        /// </summary>
        private float m_MovingServerTimer = 0f;
        private float m_MovingTime = 0f;
        private Vector2 m_MovingTargetPosition = new Vector2(0, 0);

        private bool m_IsSelected = false;
        private bool m_DetectCollisions = false;
        private bool m_Interactable = false;

        public RectTransform rectTransform { get; private set; }

        public DateTime snapshotDate { get; private set; }
        public UserEntity userEntity { get; private set; }

        public bool canDrag { get; protected set; } = true;
        public bool canMove { get; protected set; } = true;
        public bool canRotate { get; protected set; } = true;

        public delegate void OnEntityCallback(EntityView entity);
        public event OnEntityCallback onSelectedEntityCB = null;
        public event OnEntityCallback onDeselectedEntityCB = null;
        public event OnEntityCallback onChangedEntityCB = null;
        public event OnEntityCallback onPointerUpCB = null; // Used to detect if the user clicked the entity (instead of a drag)

        public bool detectCollisions
        {
            get { return m_DetectCollisions; }
            // Enabling shows the outline only while selected. Disabling uses the contact point
            // controller, which is set in InitializeEntity.
            set
            {
                m_DetectCollisions = value;

                if(m_DetectCollisions)
                {
                    if(m_IsSelected)
                        ShowCollisionOutline();
                }
                else
                {
                    m_CollisionOutline.gameObject.SetActive(false);
                    m_ContactPointController.HideContactPoints();
                }
            }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                // Turning interactable off also forces the toggle off, so a non-interactable
                // entity is never left selected.
                m_Interactable = value;
                GetComponent<Toggle>().interactable = value;

                if(!value)
                    GetComponent<Toggle>().isOn = false;
            }
        }

        public float labelSizeMod = 1f;

        /// <summary>
        /// The snapshot date is applied before the label is positioned, so the label starts at the
        /// entity's position for that date.
        /// </summary>
        protected void InitializeEntity(UserEntity userEntity, DateTime snapshotDate, ContactPointController contactPointController, string label, Transform labelContainer = null)
        {
            this.userEntity = userEntity;
            m_LabelContainer = labelContainer;

            m_ContactPointController = contactPointController;

            // Store some useful references
            rectTransform = GetComponent<RectTransform>();
            m_EntityRenderer = GetComponent<PolygonRenderer>();

            // Initialize the facility and the line renderer
            m_EntityRenderer.Initialize(userEntity.GetVertices(), userEntity.GetTriangles(), userEntity.GetUVs(), userEntity.GetTexture());

            // Ensure our local scale is one so calculations are simplified
            transform.localScale = Vector3.one;

            // Set the date, which will move the facility to where it was on that day
            SetSnapshotDate(snapshotDate);

            // Disable the collision lines
            m_CollisionOutline.Initialize(userEntity.GetLocalCollisionVertices(), m_CollisionLineThickness);
            m_CollisionOutline.gameObject.SetActive(false);
            m_CollisionOutline.customOffset = m_EntityRenderer.offset;

            // Align and size the label
            m_LabelTransform.SetParent(labelContainer);
            m_LabelTransform.rotation = Quaternion.identity;
            m_LabelTransform.position = transform.position;

            // labelTagSize 0 to 3 maps to scales 0.6, 0.9, 1.3 and 1.7, each times labelSizeMod.
            // Size 2 with a mod of 0.5 gives 0.65. Any other value leaves the scale unchanged.
            if(UserProfile.currentUser.userPrefs.labelTagSize == 0)
            {
                m_LabelTransform.localScale = new Vector3(0.6f, 0.6f) * labelSizeMod;
            }
            else if(UserProfile.currentUser.userPrefs.labelTagSize == 1)
            {
                m_LabelTransform.localScale = new Vector3(0.9f, 0.9f) * labelSizeMod;
            }
            else if (UserProfile.currentUser.userPrefs.labelTagSize == 2)
            {
                m_LabelTransform.localScale = new Vector3(1.3f, 1.3f) * labelSizeMod;
            }
            else if (UserProfile.currentUser.userPrefs.labelTagSize == 3)
            {
                m_LabelTransform.localScale = new Vector3(1.7f, 1.7f) * labelSizeMod;
            }


            m_txtLabel.text = label;

            // This throws if no GameObject named "FacilitiesTab" with this controller exists.
            m_facilitiesTabController = GameObject.Find("FacilitiesTab").GetComponent<FacilitiesTabController>();

            // Refresh the color based on status and selection
            RefreshColor();
        }

        protected void DisableLabelForHangar(UserFacility userFacility)
        {
            if(userFacility.type == FacilityLayout.Hangar)
                m_LabelTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Moves the entity to the position and rotation stored for this date, then notifies
        /// subclasses.
        /// </summary>
        public void SetSnapshotDate(DateTime date)
        {
            snapshotDate = date;
            UserEntitySnapshot snapshot = userEntity.GetSnapshot(date);
            
            GetComponent<RectTransform>().anchoredPosition = snapshot.Position;
            GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, snapshot.Rotation);

            OnChange_Date();
        }

        protected virtual void OnChange_Date() { }

        protected virtual void Update()
        {
            // The label is under a different parent, so it has to follow the entity every frame.
            // Its scale is reapplied each frame so a changed preference shows without
            // reinitializing.
            m_LabelTransform.position = transform.position;

            if (UserProfile.currentUser.userPrefs.labelTagSize == 0)
            {
                m_LabelTransform.localScale = new Vector3(0.6f, 0.6f) * labelSizeMod;
            }
            else if (UserProfile.currentUser.userPrefs.labelTagSize == 1)
            {
                m_LabelTransform.localScale = new Vector3(0.9f, 0.9f) * labelSizeMod;
            }
            else if (UserProfile.currentUser.userPrefs.labelTagSize == 2)
            {
                m_LabelTransform.localScale = new Vector3(1.3f, 1.3f) * labelSizeMod;
            }
            else if (UserProfile.currentUser.userPrefs.labelTagSize == 3)
            {
                m_LabelTransform.localScale = new Vector3(1.7f, 1.7f) * labelSizeMod;
            }

            // Rotation and position are updated before collision so the contact points use this
            // frame's pose.
            UpdateRotation();
            UpdatePosition();
            UpdateCollision();
        }

        /// <summary>
        /// Every failed check calls EndRotation. A rotation that was in progress is committed and
        /// reported once, whatever stops it.
        /// </summary>
        private void UpdateRotation()
        {
            // Don't let the user rotate if the option says so
            if(!canRotate)
            {
                EndRotation();
                return;
            }

            // Don't let the user rotate if not interactable
            if(!interactable)
            {
                EndRotation();
                return;
            }
            
            // Don't let the user rotate if this entity is locked
            if(userEntity.isLocked)
            {
                EndRotation();
                return;
            }
            
            // Don't let the user rotate if they're not selecting this entity
            if(!GetComponent<Toggle>().isOn || !canDrag)
            {
                EndRotation();
                return;
            }

            // Make sure the  mouse isn't over a UI element
            if(EventSystem.current.currentSelectedGameObject != null)
            {
                EndRotation();
                return;
            }

            // Don't let the user rotate if they're not holding left shift or touching with two fingers
            if(!Input.GetKey(KeyCode.LeftShift) && Input.touchCount != 2)
            {
                EndRotation();
                return;
            }

            RectTransform _rectTransform = GetComponent<RectTransform>();

            // If - We haven't started rotating, and the user just started, we need to store some variables
            if(!m_IsUserRotating)
            {
                m_IsUserRotating = true;

                // The start angle is a signed angle from up, in degrees from -180 to 180. It comes
                // from the two-touch vector on mobile, otherwise from the entity centre to the
                // mouse.
                if(AppConstants.useMobileControls && Input.touchCount == 2)
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, (Input.touches[1].position - Input.touches[0].position).normalized);
                else
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, ((Vector2)(Input.mousePosition - _rectTransform.position)).normalized);
            }

            // Allow the keys to rotate too
            // Changed to allow 0.5 degree per key press.
            if(Input.GetKeyDown(KeyCode.LeftArrow))
                m_DragStartRotation -= 0.5f;
            if(Input.GetKeyDown(KeyCode.RightArrow))
                m_DragStartRotation += 0.5f;
            if(Input.GetKeyDown(KeyCode.UpArrow))
                m_DragStartRotation--;
            if(Input.GetKeyDown(KeyCode.DownArrow))
                m_DragStartRotation++;

            // Calculate the rotation to the mouse
            float rot = Vector2.SignedAngle(Vector2.up, ((Vector2)Input.mousePosition - (Vector2)_rectTransform.position).normalized);

            if(AppConstants.useMobileControls && Input.touchCount == 2)
                rot = Vector2.SignedAngle(Vector2.up, (Input.touches[1].position - Input.touches[0].position).normalized);

            
            // Calculate the angle to rotate our entity
            float relativeRotation = rot - m_DragStartRotation;

            // Store the rotation so we can rotate relatively from the new rotation
            m_DragStartRotation = rot;

            // SIIIIICCCCKKKKK!
            _rectTransform.Rotate(0f, 0f, relativeRotation);

            // Store the rotation change (relative to our EULER ANGLES)
            userEntity.SetRotation(snapshotDate, rectTransform.localEulerAngles.z);
        }

        private void EndRotation()
        {
            if(!m_IsUserRotating)
                return;

            m_IsUserRotating = false;

            // Use euler angles so we start at 0. That's easier to deal with than 180
            userEntity.SetRotation(snapshotDate, rectTransform.localEulerAngles.z);

            // Because we've finished modifying, we want to save our changes
            if(onChangedEntityCB != null)
                onChangedEntityCB(this);
        }

        private void UpdatePosition()
        {
            // Allow entities to be handled with keyboard controls
            bool useKeyboardMovement = (Input.GetKey(KeyCode.RightArrow) || 
                Input.GetKey(KeyCode.LeftArrow) || 
                Input.GetKey(KeyCode.UpArrow) || 
                Input.GetKey(KeyCode.DownArrow)) && 
                !Input.GetKey(KeyCode.LeftShift);

            if(m_MovingTime < m_MovingRate)
                m_MovingTime += Time.deltaTime;

            if(EventSystem.current.currentSelectedGameObject != null)
                useKeyboardMovement = false;

            if (!canMove)
                useKeyboardMovement = false;


            // Keyboard movement is fed through the normal drag path. A drag is begun at position
            // zero, and each step moves the synthetic pointer 1 unit per held arrow key. OnDrag
            // only applies the difference from the previous position, so starting at zero is
            // enough.
            if(m_IsSelected && useKeyboardMovement && m_MovingTime >= m_MovingRate)
            {
                m_MovingServerTimer = 1f;

                if(!m_IsUserMoving)
                {
                    m_IsUserMoving = true;

                    // Only button and position are read from these synthetic events, so no event
                    // system is passed.
                    PointerEventData evData = new PointerEventData(null);
                    evData.button = PointerEventData.InputButton.Left;
                    evData.position = Vector2.zero;

                    m_MovingTargetPosition = Vector2.zero;
                    OnBeginDrag(evData);
                }

                if(Input.GetKey(KeyCode.LeftArrow)) m_MovingTargetPosition.x -= 1;
                if(Input.GetKey(KeyCode.RightArrow)) m_MovingTargetPosition.x += 1;
                if(Input.GetKey(KeyCode.UpArrow)) m_MovingTargetPosition.y += 1;
                if(Input.GetKey(KeyCode.DownArrow)) m_MovingTargetPosition.y -= 1;
                m_MovingTime = 0;

                PointerEventData evData_d = new PointerEventData(null);
                evData_d.button = PointerEventData.InputButton.Left;
                evData_d.position = m_MovingTargetPosition;
                OnDrag(evData_d);
            }
            else if(m_IsUserMoving && m_MovingServerTimer > 0f)
            {
                m_MovingServerTimer -= Time.deltaTime;

                if(m_MovingServerTimer <= 0f)
                {
                    m_IsUserMoving = false;

                    PointerEventData evData = new PointerEventData(null);
                    evData.button = PointerEventData.InputButton.Left;
                    OnEndDrag(evData);
                }
            }
        }

        private void UpdateCollision()
        {
            // If the collision detection option is disabled, don't do it
            if(!detectCollisions)
                return;

            //If we're not the selected entity, don't do it
            if(!m_IsSelected)
                return;


            UserEntitySnapshot snapshot = userEntity.GetSnapshot(snapshotDate);
            
            List<Vector2> collisionPoints = new List<Vector2>();
            // Calculate the aircraft contact points
            foreach(UserAircraft ua in UserProfile.currentUser.userAircraft)
            {
                // The buffer is passed negated here, in the same way as the outline in
                // ShowCollisionOutline.
                if(ua.GetFacilityID(snapshotDate) != snapshot.FacilityID || ua.id == userEntity.id)
                    continue; // They're not in our facility, or it's this object, skip 'em
                
                collisionPoints.AddRange(userEntity.GetContactPoints(snapshotDate, ua, -UserProfile.currentUser.userPrefs.collisionBuffer));

            }
            // Calculate the obstacle contact points
            foreach(UserObstacle uo in UserProfile.currentUser.userObstacles)
            {
                if(uo.GetFacilityID(snapshotDate) != snapshot.FacilityID || uo.id == userEntity.id)
                    continue; // They're not in our facility, or it's this object, skip 'em

                collisionPoints.AddRange(userEntity.GetContactPoints(snapshotDate, uo, -UserProfile.currentUser.userPrefs.collisionBuffer));
            }

            // Calculate the wall contact points
            LineRendererUI.Line[] walls = UserProfile.currentUser.GetUserFacilityByID(snapshot.FacilityID).GetWalls(0f, 0f);
            collisionPoints.AddRange(userEntity.GetContactPoints(snapshotDate, walls, -UserProfile.currentUser.userPrefs.collisionBuffer));

            // Contact points are computed in the parent's local space. The controller draws them
            // in world space.
            for(int i = 0; i < collisionPoints.Count; i++)
                collisionPoints[i] = transform.parent.TransformPoint(collisionPoints[i]);

            // Send the points over to the contact point controller to be drawn
            m_ContactPointController.SetContactPoints(collisionPoints.ToArray());

            #region Closest Points

            // Make a list of entities to use
            List<UserEntity> entities = new List<UserEntity>(UserProfile.currentUser.userAircraft.Count + UserProfile.currentUser.userObstacles.Count);
            entities.AddRange(UserProfile.currentUser.userAircraft);
            entities.AddRange(UserProfile.currentUser.userObstacles);

            // Remove the ones not in this facility
            entities = entities.FindAll((entity) => entity.GetFacilityID(snapshotDate) == snapshot.FacilityID && !(entity.id == userEntity.id));

            // Closest points
            Vector2[] closestPoints = userEntity.GetClosestCollisionPoints(snapshotDate, entities.ToArray(), walls, -UserProfile.currentUser.userPrefs.collisionBuffer);

            // The distance is measured in parent-local units before the points become world space,
            // then treated as feet and converted. With fewer than two points it stays 0 and the
            // markers are cleared.
            float distance = 0f;
            if(closestPoints.Length >= 2)
                distance = (closestPoints[1] - closestPoints[0]).magnitude;

            for(int i = 0; i < closestPoints.Length; i++)
                closestPoints[i] = transform.parent.TransformPoint(closestPoints[i]);

            distance = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(distance);

            if(distance > 0f)
                m_ContactPointController.SetClosestPoints(closestPoints, distance.ToString("N2"));
            else
                m_ContactPointController.SetClosestPoints(new Vector2[0], "");
            #endregion
        }

        public void OnValueChanged_Toggle(bool isOn)
        {
            // A repeated select is ignored so the selection callback and movement tracking do not
            // start twice.
            if(m_IsSelected && isOn)
                return;

            m_IsSelected = isOn;
            if(isOn == true)
            {
                // The player has just selected the entity

                // If we're allowing collision detection, then show it
                if(detectCollisions)
                    ShowCollisionOutline();

                // Let everyone know
                if(onSelectedEntityCB != null)
                    onSelectedEntityCB(this);

                TeldelixAnalytics.BeginTrackFacilityMovement(userEntity.GetFacilityID(snapshotDate));
            }
            else
            {
                // The player has just deselected the entity

                // Stop showing collision lines
                m_ContactPointController.HideContactPoints();

                // Disable the collision outline
                m_CollisionOutline.gameObject.SetActive(false);

                // Let everyone know
                if(onDeselectedEntityCB != null)
                    onDeselectedEntityCB(this);

                TeldelixAnalytics.EndTrackFacilityMovement();
            }

            // Update the color to reflect new selection
            RefreshColor();
        }

        private void ShowCollisionOutline()
        {
            // Update info for our collision outline
            m_CollisionOutline.Initialize(userEntity.GetLocalCollisionVertices(-UserProfile.currentUser.userPrefs.collisionBuffer), m_CollisionLineThickness);
            m_CollisionOutline.gameObject.SetActive(true);
            m_CollisionOutline.customOffset = m_EntityRenderer.offset;
        }

        /// <summary>
        /// Priority order is locked, then selected (cyan), then status colour. statusCategories
        /// must contain the entity's status, or the lookup fails.
        /// </summary>
        public virtual void RefreshColor()
        {
            // Refreshes the color based on status category and locked state
            if(userEntity.isLocked)
            {
                m_EntityRenderer.color = AppConstants.lockedColor;
                return;
            }

            if(GetComponent<Toggle>().isOn)
            {
                m_EntityRenderer.color = new UnityEngine.Color(0f, 1f, 1f, 1f); // Cyan
                return;
            }

            StatusCategory category = UserProfile.currentUser.userPrefs.statusCategories[userEntity.status];

            m_EntityRenderer.color = category.backgroundColor;
        }

        public void OnBeginDrag(PointerEventData evData)
        {
            // Return if we're not using the left mouse button
            if(evData.button != PointerEventData.InputButton.Left)
                return;

            // Don't let the user mess with the entity if not interactable
            if(!interactable)
                return;

            // Don't let the user move the entity if the option says so
            if(!canDrag)
                return;

            // Only the start is recorded here. OnDrag moves by the difference from the last
            // position it saw.
            m_DragStartPosition = evData.position;
        }

        public void OnDrag(PointerEventData evData)
        {
            // Return if we're not using the left mouse button
            if(evData.button != PointerEventData.InputButton.Left)
                return;

            // Don't let the user mess with the entity if not interactable
            if(!interactable)
                return;

            // Don't let the user move the entity if the option says so
            if(!canDrag)
                return;

            // Don't move this object if it's locked
            if(userEntity.isLocked)
                return;

            // On mobile the entity must be selected first, so touching an unselected entity does
            // not move it.
            if (AppConstants.useMobileControls && !m_IsSelected)
                return;

            // Calculate the drag direction
            Vector2 dragDirection = evData.position - m_DragStartPosition;
            m_DragStartPosition = evData.position;

            // SIIIIICCCCKKKKK!
            transform.position += new Vector3(dragDirection.x, dragDirection.y, 0);

            // Save the new position (This is relative to it's parent, not absolute_)
            userEntity.SetPosition(snapshotDate, rectTransform.anchoredPosition);
        }

        public void OnEndDrag(PointerEventData evData)
        {
            // These two run before the guards, so even a rejected drag reports pointer-up and sets
            // the change type.
            userEntity.EntityChangeType = UserEntity.MoveActionType;

            if (onPointerUpCB != null)
                onPointerUpCB(this);

            if (evData.button != PointerEventData.InputButton.Left)
                return;

            // Don't let the user mess with the entity if not interactable
            if(!interactable)
                return;

            // Don't let the user move the entity if the option says so
            if(!canDrag)
                return;

            // Don't move this object if it's locked
            if(userEntity.isLocked)
                return;

            if (AppConstants.useMobileControls && !m_IsSelected)
                return;

            // Because we've finished dragging, we want to save our changes
            if(onChangedEntityCB != null)
                onChangedEntityCB(this);

            TeldelixAnalytics.TrackFacilityMovement();
        }

        public void OnChangedEntity()
        {
            if(onChangedEntityCB != null)
                onChangedEntityCB(this);
        }

        public void OnPointerClick(PointerEventData evData)
        {
            if (!interactable)
                return;

            if (onPointerUpCB != null)
                onPointerUpCB(this);

            // Open the dialog if it's a right click OR a left click with the left control held
            if(evData.button == PointerEventData.InputButton.Right
             || (evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
            {
                ToggleDetailsDialog();
            }
        }

        public void OnHold_Entity()
        {
            if(!AppConstants.useMobileControls)
                return;

            // Don't let the user mess with the entity if not interactable
            if(!interactable)
                return;

            ToggleDetailsDialog();
        }

        private void ToggleDetailsDialog()
        {
            // A second request closes the open dialog. The reference is cleared in the close
            // callback, not here.
            if(m_DetailsDialog != null)
            {
                m_DetailsDialog.Close();
                return;
            }

            m_DetailsDialog = OpenDetailsDialog();
            if(m_DetailsDialog != null)
                m_DetailsDialog.onCloseDialogCB += OnClosed_DetailsDialog;
        }

        private void OnClosed_DetailsDialog(Dialog dlg)
        {
            // Ignore close events from a dialog that is no longer the current one.
            if(m_DetailsDialog != dlg)
                return;

            m_DetailsDialog.onCloseDialogCB -= OnClosed_DetailsDialog;
            m_DetailsDialog = null;

            // Closing the details dialog counts as a change so any edits get saved.
            OnChangedEntity();
        }

        protected virtual void OnDestroy()
        {
            if(m_DetailsDialog != null)
                m_DetailsDialog.Close();

            // The label was reparented in InitializeEntity, so it is not destroyed with this
            // object.
            Destroy(m_LabelTransform.gameObject);

            // Destroyed while selected: clean up the same way as a deselect.
            if(m_IsSelected)
            {
                m_ContactPointController.HideContactPoints();
                TeldelixAnalytics.EndTrackFacilityMovement();
            }

        }





        public int m_changedEntityActionType;

    }
}
