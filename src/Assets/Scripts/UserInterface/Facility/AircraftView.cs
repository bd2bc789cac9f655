/*
 * Shows a user aircraft in the facility view, labelled with its tail, and opens that aircraft's
 * details dialog for the snapshot date.
 */
using System;
using UnityEngine;
using UserInterface.Dialogs;
using Data.Json;

namespace UserInterface.Facility
{
    public class AircraftView : EntityView
    {
        public void Initialize(UserAircraft userAircraft, DateTime snapshotDate, ContactPointController contactPointController, Transform labelContainer)
        {
            InitializeEntity(userAircraft, snapshotDate, contactPointController, userAircraft.tail, labelContainer);
        }

        protected override Dialog OpenDetailsDialog()
        {
            return AircraftDetailsDialog.Create((UserAircraft)userEntity, snapshotDate);
        }
    }
}
