/*
 * Ribbon states that cover sign-in status and whether any projects exist.
 */
namespace LAYER.RevitUI
{
	public enum RibbonMode
	{
		Default,
		SignedIn,
		SignedOut,
		NoProjects,
		ProjectsExist
	}
}
