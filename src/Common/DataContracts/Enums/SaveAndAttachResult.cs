/*
 * Three outcomes of a save-and-attach choice: cancel, attach only, or attach and save.
 */
namespace Layer.Common.DataContracts.Enums
{
	public enum SaveAndAttachResult
	{
		Cancel,
		AttachOnly,
		AttachAndSave
	}
}
