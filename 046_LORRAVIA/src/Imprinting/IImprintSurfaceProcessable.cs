/*
 * Contract exposing SurfaceProcessParameters and a FindImprintedSurfaces call that returns a
 * SurfaceProcessResult.
 */
namespace LORRAVIA.Imprinting
{
	public interface IImprintSurfaceProcessable
	{
		SurfaceProcessParameters Parameters
		{
			get;
		}

		SurfaceProcessResult FindImprintedSurfaces();
	}
}
