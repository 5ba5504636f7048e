/*
 * Lists event kinds for reporting. Each member carries a System.ComponentModel Description
 * attribute that gives its readable label, such as "Sync Started" for SyncStarted.
 */
using System.ComponentModel;

namespace Layer.Common.DataContracts.Enums
{
    public enum IntercomEvent
	{
        [Description("General Information")]
        GeneralInformation,
        [Description("Exception")]
        Exception,
        [Description("Button Clicked")]
        ButtonClicked,
        [Description("Sync Started")]
        SyncStarted,
        [Description("Sync Successfull")]
        SyncSuccessfull,
        [Description("Sync Failed")]
        SyncFailed,
        /// <summary>
        /// The label reads "Active Project Changed" while the member is ActiveProjectChange, so
        /// code that matches on labels must use the Description text.
        /// </summary>
        [Description("Active Project Changed")]
        ActiveProjectChange,
        [Description("SignOut Exception")]
        SignOutException,
        [Description("Attach Model Exception")]
        AttachModelException,
        [Description("Startup Exception")]
        StartupException
    }
}
