/*
 * A record carrying a single settable integer property, NActions.
 */
namespace Activities.Desktop.Linux.Core
{
using Tmds.DBus.Protocol;
internal record ActionProperties
	{
		int __nActions;
		public int NActions { get => __nActions; set => __nActions = value; }
	}
}
