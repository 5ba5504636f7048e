/*
 * Names three element kinds: Element, Reference and Type.
 */
namespace Layer.Common.DataContracts.Enums
{
	public enum ElementType
	{
		Element, Reference, Type
	}
}
