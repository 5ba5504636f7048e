using Autodesk.Revit.DB;
using Layer.Common.DataContracts;
using Element = Autodesk.Revit.DB.Element;

namespace LAYER.Contracts
{
	/// <summary>
	/// Reads elements and parameters of one built-in category from a Revit document.
	/// </summary>
	public interface IRevitEngine
	{
		Element[] GetElementsForCategory(Document doc, int categoryId);
		Param[] GetParametersForCategory(Document doc, int categoryId);
	}
}
