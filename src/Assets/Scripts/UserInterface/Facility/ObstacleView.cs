/*
 * Sets up an obstacle's view in a facility and opens its details. Initialize hands its arguments
 * to InitializeEntity, then calls DisableLabelForHangar for each current-user facility whose two
 * name parts, joined with no space, equal the obstacle's tail. OpenDetailsDialog opens a dialog
 * for the obstacle's facility on the snapshot date and routes the dialog's facility choice to the
 * facilities tab's ShowFacility.
 */
using System;
using UnityEngine;
using UserInterface.Dialogs;
using UserInterface.Tab;
using Data.Json;
using Data.User;

namespace UserInterface.Facility
{
    public class ObstacleView : EntityView
    {
        public void Initialize(UserObstacle userObstacle, DateTime snapshotDate, ContactPointController contactPointController, Transform labelContainer)
        {
            InitializeEntity(userObstacle, snapshotDate, contactPointController, userObstacle.tail, labelContainer);

            // An obstacle named after a facility stands for that hangar
            foreach (UserFacility userFacility in UserProfile.currentUser.userFacilities)
            {
                if (userObstacle.tail == userFacility.nameA + userFacility.nameB)
                    DisableLabelForHangar(userFacility);
            }
        }

        protected override Dialog OpenDetailsDialog()
        {
            UserObstacle userObstacle = (UserObstacle)userEntity;
            ObstacleDetailsDialog dialog = ObstacleDetailsDialog.Create(userObstacle, userObstacle.GetFacilityID(snapshotDate));
            // GameObject.Find sees only active objects, so the tab's object must be active when
            // the dialog opens.
            dialog.onSelectFacilityCB += GameObject.Find("FacilitiesTab").GetComponent<FacilitiesTabController>().ShowFacility;
            return dialog;
        }
    }
}
