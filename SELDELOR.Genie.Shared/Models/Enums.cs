/*
 * A member without a value takes the previous member's value plus one, and an alias counts as the
 * previous member. So the name after a run of aliases is one more than the aliased value.
 * Inserting, removing or reordering a member renumbers every later one. Only ButtonActionType
 * fixes all its values, starting at 1, and ResidentButtonIndexValue takes its one value from it.
 */
namespace SELDELOR.Genie.Shared.Models
{
    // The kiosk's enums. JSON carries them as numbers between the state machine and the display, so
    // both share these values. Names that stand for one thing are aliases of one value.

    public enum DisplayStateType
    {
        /// <summary>
        /// NoState is 0, the default. AmbientState through TextState run from 1 to 12, and each
        /// alias equals the member it names, e.g. PromoMedia is 2.
        /// </summary>
        NoState = 0,
        AmbientState,
        Ambient = AmbientState,
        PromotionalState,
        Promotional = PromotionalState,
        PromoMedia = PromotionalState,
        GenieInfoManualsState,
        GenieInfoCarousel = GenieInfoManualsState,
        GenieInfoManualMediaItemState,
        InfoManualMediaItem = GenieInfoManualMediaItemState,
        GenieInfoMedia = GenieInfoManualMediaItemState,
        /// <summary>
        /// WelcomeState (5) through TextState (12) are the states ResidentViewsHandler maps to
        /// resident views. The alias StaticText is 5, not TextState's 12, which StaticTextView and
        /// UserStatusTextViewer alias.
        /// </summary>
        WelcomeState,
        StaticTextMessageWithHeaderWithReset = WelcomeState,
        StaticText = WelcomeState,
        NewMessagesState,
        IncomingMessage = NewMessagesState,
        UserMessageState,
        ResidentMessageViewer = UserMessageState,
        UserMessage = UserMessageState,
        ResidentMessageMedia = UserMessageState,
        SendMessageToUserState,
        PhoneBookState,
        PhoneBookWelcome = PhoneBookState,
        PhoneBookViewer = PhoneBookState,
        Phonebook = PhoneBookState,
        /// <summary>
        /// MemoryAlbumListState is 10 and MemoryAlbums aliases it, while MemoryAlbumsViewer below
        /// is a separate member with 18.
        /// </summary>
        MemoryAlbumListState,
        Albums = MemoryAlbumListState,
        MemoryAlbumsWelcome = MemoryAlbumListState,
        MemoryAlbums = MemoryAlbumListState,
        ResidentMemoryAlbumList = MemoryAlbumListState,
        MemoryAlbumViewer = MemoryAlbumListState,
        MemoryAlbumItemState,
        MemoryAlbumsMediaItems = MemoryAlbumItemState,
        MemoryAlbumItem = MemoryAlbumItemState,
        ResidentMemoryAlbumMedia = MemoryAlbumItemState,
        MemoryAlbumMediaViewer = MemoryAlbumItemState,
        TextState,
        StaticTextView = TextState,
        UserStatusTextViewer = TextState,
        KioskManagerActivationState,
        Manager = KioskManagerActivationState,
        ManagerView = KioskManagerActivationState,
        GenieInfoState,
        GenieInfo = GenieInfoState,
        /// <summary>
        /// StartupState is 15. No member from here down has an alias, so values rise by one to
        /// ResidentMessageListDelete at 29.
        /// </summary>
        StartupState,
        Shutdown,
        IncomingVideoCall,
        MemoryAlbumsViewer,
        ShowingGenieInfoMemoryAlbum,
        PhoneBookToHandsetConnected,
        NoNewMemoryAlbumItemsWelcome,
        MemoryAlbumTransferViewer,
        Active,
        Dormant,
        Sleep,
        ResidentMessageList,
        ResidentMessageInbox,
        ResidentMessageArchive,
        ResidentMessageListDelete
    }

    /// <summary>
    /// Values run Startup 0, Ambient 1, GenieInfo 2, Resident 3, Manager 4. Default aliases
    /// Resident, so default(KioskModeType) is 0, Startup, not Default.
    /// </summary>
    public enum KioskModeType
    {
        Startup = 0,
        NotModalKiosk = Startup,
        Ambient,
        AmbientMode = Ambient,
        Fallow = Ambient,
        GenieInfo,
        Info = GenieInfo,
        GenieInfoDisplay = GenieInfo,
        Kiosk = GenieInfo,
        Resident,
        UserDetected = Resident,
        Listen = Resident,
        Default = Resident,
        Manager,
        Administration = Manager
    }

    /// <summary>
    /// None (0) and NoAction (1) are different values. PhoneOffHook is 3 and PhoneOnHook 4, and
    /// values rise to RecordVoiceStart at 22.
    /// </summary>
    public enum UserActionType
    {
        None = 0,
        NoAction,
        ResidentCard,
        ActivateResidentKeyCard = ResidentCard,
        PhoneOffHook,
        UserNeedsHelp = PhoneOffHook,
        PhoneOnHook,
        CancelUserActionOrDoneUsingResident = PhoneOnHook,
        Next,
        SlideShowNextItem = Next,
        NextMessageRequested = Next,
        SelectNextAlbum,
        ViewNextPageOfMemoryAlbums = SelectNextAlbum,
        SelectPreviousAlbum,
        ViewPreviousPageOfMemoryAlbums = SelectPreviousAlbum,
        ResetToAmbientAction,
        PhoneBookAction,
        MemoryAlbumAction,
        ManualButtonPressed,
        ListenButtonPressed,
        Play = ListenButtonPressed,
        VideoAudioPlayPauseToggled = ListenButtonPressed,
        Call,
        /// <summary>
        /// MemoryAlbums is 14 here, while ButtonActionType.MemoryAlbums is 5 and
        /// DisplayStateType.MemoryAlbums is 10, so a cast between these enums does not keep the
        /// meaning.
        /// </summary>
        MemoryAlbums,
        Up,
        Down,
        VideoMessageCallRequested,
        OnScreenCallButtonPushed,
        ViewPhoneBookRequested,
        ViewMemoryAlbumsRequested,
        DeactivateResidentImpersonationMode,
        RecordVoiceStart
    }

    /// <summary>
    /// Each alias equals the member just above it, e.g. SetMediaPlayState is MediaStatusChange, 13.
    /// ShutdownSoftware ends the list at 14.
    /// </summary>
    public enum InternalEngineActionType
    {
        None = 0,
        DisplayWarningMessageTimeoutAction,
        KeySlotStateChange,
        SetKeyStatus = KeySlotStateChange,
        PhoneStateChange,
        SetHandsetStatus = PhoneStateChange,
        SystemReadyState,
        SetOfflineIndicator = SystemReadyState,
        KioskIsRebooting,
        ErrorResidentSecurityException = KioskIsRebooting,
        KioskManagerAction,
        ActivateManagersKeyCard = KioskManagerAction,
        KioskIsActivating,
        StartResidentActivation = KioskIsActivating,
        KioskIsDeActivating,
        StopResidentActivation = KioskIsDeActivating,
        SessionTimeout,
        ResidentSessionTimedOut = SessionTimeout,
        KeyCardIsUnrecognized,
        ActivateUnrecognizedKeyCard = KeyCardIsUnrecognized,
        SendMessageToUserIsSent,
        VoiceRecordingReset = SendMessageToUserIsSent,
        SendMessageToUserNotSent,
        MediaStatusChange,
        SetMediaPlayState = MediaStatusChange,
        ShutdownSoftware
    }

    /// <summary>
    /// OFF_HOOK is 1 with four aliases, among them Connected, which differs from CallConnected at
    /// 3.
    /// </summary>
    public enum HandsetStatusType
    {
        WaitingForReport = 0,
        OFF_HOOK,
        Offhook = OFF_HOOK,
        OffHook = OFF_HOOK,
        Connected = OFF_HOOK,
        DoNotDisturb = OFF_HOOK,
        ON_HOOK,
        OnHook = ON_HOOK,
        Portal = ON_HOOK,
        CallConnected
    }

    /// <summary>
    /// Empty shares 0 with NONE, so an unset status reads as an empty slot.
    /// </summary>
    public enum KeySlotStatusType
    {
        NONE = 0,
        Empty = NONE,
        KEYCARD_IS_INSERTED,
        Inserted = KEYCARD_IS_INSERTED,
        KEYCARD_IS_REMOVED
    }

    public enum SpecialActionType
    {
        MediaEndedAction
    }

    /// <summary>
    /// Button action ids as the Hub's kiosk configuration gives them.
    /// </summary>
    public enum ButtonActionType
    {
        /// <summary>
        /// Values start at 1, so default(ButtonActionType), 0, names no action.
        /// </summary>
        NextMediaItem = 1,
        NextPageOfMediaItems = 2,
        PreviousPageOfMediaItems = 3,
        RecordVoiceMessage = 4,
        MemoryAlbums = 5,
        DoneResidentInImpersonationMode = 6,
        KillDisplay = 7,
        YesReplayMediaItem = 8,
        PhoneBook = 9,
        GenieInfo = 10,
        Go = 11
    }

    /// <summary>
    /// Created, New and Unseen all alias None, 0; Read is 1 and Viewed is 2.
    /// </summary>
    public enum ResidentMessageStatusType
    {
        None = 0,
        Created = None,
        New = None,
        Unseen = None,
        Read,
        Viewed
    }

    /// <summary>
    /// Panel buttons as the display compares them with the last pressed button's action id.
    /// </summary>
    public enum ResidentButtonIndexValue
    {
        /// <summary>
        /// PanelOn is ButtonActionType.MemoryAlbums, 5, and follows any change to it.
        /// </summary>
        PanelOn = ButtonActionType.MemoryAlbums
    }

    public enum StaticTextType
    {
        WarmWelcome,
        ThatIsTheLastMemoryAlbum,
        NoMemoryAlbumsChooseAnother,
        NoNewAlbumMedia,
        NewMemoryAlbumItems,
        NoNewSoGoingBackToHomeScreen,
        NoCalling
    }

    /// <summary>
    /// AmbientMedia is 0, so an AmbientMediaBlob whose MediaType is never set holds it.
    /// </summary>
    public enum AmbientMediaType
    {
        AmbientMedia
    }
}
