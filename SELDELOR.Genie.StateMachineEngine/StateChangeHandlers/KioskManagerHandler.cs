/*
 * Drives the manager screen, which cycles a selection through the kiosk's resident profiles and
 * lets the manager act as the selected resident. Advancing moves the IsSelected flag to the next
 * profile and wraps to the first after the last. The listen button raises ActivationEvent with
 * that profile's key card id so a subscriber can start the resident session. A resident card
 * carrying a ResidentState goes straight to the welcome handler. Entering the handler switches to
 * manager mode and advances the selection once.
 */
using System;
using System.Linq;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class KioskManagerHandler : StateChangeHandlerBase
    {
        public KioskManagerHandler()
        {
            HandlerForState = DisplayStateType.Manager;
        }

        /// <summary>
        /// Re-queried on each access, so it reflects the current IsSelected flags; when several
        /// profiles are flagged, the first one wins.
        /// </summary>
        private static KioskResidentProfileState SelectedResident => CurrentState.Kiosk.ResidentProfiles.FirstOrDefault(r => r.IsSelected);
        public event EventHandler ActivationEvent;

        private bool ImpersonateSelectedResident()
        {
            if (SelectedResident == null)
            {
                return false;
            }

            var args = new ResidentActivationEventArgs
            {
                KeyCardId = SelectedResident.KeyCardId
            };
            // With no subscriber nothing is raised, but true is still returned.
            ActivationEvent?.Invoke(this, args);

            return true;
        }

        private static bool SetSelectedResident()
        {
            if (CurrentState.Kiosk.ResidentProfiles.Count == 0)
            {
                return false;
            }

            // Example: with four profiles and index 3 selected, the index becomes 4 and wraps to
            // 0; with none selected it starts at -1 and lands on 0.
            var selectedResidentIndex = SelectedResident != null ? CurrentState.Kiosk.ResidentProfiles.IndexOf(SelectedResident) : -1;
            selectedResidentIndex++;
            if (selectedResidentIndex >= CurrentState.Kiosk.ResidentProfiles.Count)
            {
                selectedResidentIndex = 0;
            }

            // Selection is matched by ResidentId, so profiles that share an id all end up
            // selected.
            var newSelectedResidentId = CurrentState.Kiosk.ResidentProfiles[selectedResidentIndex].ResidentId;
            foreach (var residentProfile in CurrentState.Kiosk.ResidentProfiles)
            {
                residentProfile.IsSelected = (residentProfile.ResidentId == newSelectedResidentId);
            }

            return true;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            SetDisplayModeAndState(KioskModeType.Manager, DisplayStateType.Manager);
            // Entering with NoAction, the default, advances the selection, so each entry into
            // manager mode moves on by one profile.
            return HandleUserAction(userActionType, UserActionType.SelectNextAlbum);
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.ResidentCard:
                    if (actionData != null && actionData.GetType() == typeof(ResidentState))
                    {
                        CurrentState.Resident = (ResidentState)actionData;
                        LogDebug("Leaving manager mode due to impersonation request. Transferring to Resident Welcome for " + CurrentState.Resident.Name);
                        // The source passed on is CurrentState.State, which is Manager when the
                        // handler was entered through TransferFromHandler.
                        return new WelcomeHandler(ApiRequest).TransferFromHandler(CurrentState.State, UserActionType.ResidentCard);
                    }
                    break;
                case UserActionType.NoAction:
                case UserActionType.SelectNextAlbum:
                    return SetSelectedResident();
                case UserActionType.ListenButtonPressed:
                    return ImpersonateSelectedResident();
            }

            return false;
        }
    }
}
