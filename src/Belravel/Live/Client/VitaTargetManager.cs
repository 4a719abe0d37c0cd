/*
 * An empty IVitaTargetManager implementation with only a parameterless constructor.
 */
namespace Belravel.Live.Client
{
	internal class VitaTargetManager : IVitaTargetManager
	{
		public VitaTargetManager()
		{
		}
	}
}
