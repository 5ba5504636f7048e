/*
 * Applies a ParameterChange to a Revit element: LookupParameter finds the element's parameter from
 * ParamId, then SetParamaterValue writes CurrentValue by the parameter's storage type.
 */
using System;
using System.Text;
using System.Linq;
using Autodesk.Revit.DB;
using Layer.Common.DataContracts;
using System.Windows.Forms;
using Element = Autodesk.Revit.DB.Element;

namespace LAYER.Service
{
	public class ParameterService
	{
		public static Parameter LookupParameter(ParameterChange parameterChange, Element element)
		{
			Parameter param = null;

			// A numeric ParamId is compared with each parameter's Id text; any other is
			// Base64-decoded text.
			if (int.TryParse(parameterChange.ParamId, out _))
			{
				param = element.GetOrderedParameters().FirstOrDefault(f => f.Id.ToString() == parameterChange.ParamId);
			}
			else
			{
				byte[] decodedBytes = Convert.FromBase64String(parameterChange.ParamId);
				var decodedString = Encoding.UTF8.GetString(decodedBytes);
				// Only the text after the first hyphen is used as the parameter name, e.g.
				// "x-Width-Top" gives "Width-Top".
				var paramName = decodedString.Split(new[] { '-' }, 2)[1];
				param = element.GetOrderedParameters().FirstOrDefault(f => f.Definition.Name == paramName);
			}

			return param;
		}

		public static bool SetParamaterValue(ParameterChange parameterChange, Parameter parameter)
		{
			switch (parameter.StorageType)
			{
				case StorageType.None:
					return false;

				case StorageType.ElementId:
					if (int.TryParse(parameterChange.CurrentValue, out var elementIdValue))
						return parameter.Set(new ElementId(elementIdValue));
					// Unparsable text falls through to return false.
					break;

				case StorageType.String:
					return parameter.Set(parameterChange.CurrentValue);

				case StorageType.Integer:
					int result;
					if (int.TryParse(parameterChange.CurrentValue, out result))
						return parameter.Set(result);
					break;

				default:
					// Covers Double, where SetValueString parses the value as display text.
					return parameter.SetValueString(parameterChange.CurrentValue);
			}
			return false;
		}
	}
}
