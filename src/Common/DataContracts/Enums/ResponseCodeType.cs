namespace Layer.Common.DataContracts.Enums
{
	/// <summary>
	/// ResponseCodeType are codes set for transaction between web service and services that call it 
	/// </summary>
	public enum ResponseCodeType
	{
		/// <summary>
		/// Sucess call response
		/// </summary>        
		Success,

		/// <summary>
		/// Unauthorized call response
		/// </summary>        
		Unauthorized,

		/// <summary>
		/// Failled call response
		/// </summary>        
		Failed,

		/// <summary>
		/// Success but no content response
		/// </summary>        
		NoContent
	}
}
