namespace Layer.Common.DataContracts.Enums
{
	public enum SyncType
	{
		/// <summary>
		/// First member, so an unset SyncType defaults to Unknown.
		/// </summary>
		Unknown,
        /// <summary>
		/// Sync type add had element added to local cache
		/// </summary>
		Add,
		/// <summary>
		/// Sync type modify had element modified in revit and local cache
		/// </summary>
		Modify,
		/// <summary>
		///  Sync type delete had element removed but remains in local cache
		/// </summary>
		Delete,
		/// <summary>
		/// Marks an element to be detached rather than deleted.
		/// </summary>
		Unattach
	}
}
