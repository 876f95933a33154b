using System.Collections.Generic;
namespace LORRAVIA.PostProcess
{
	/// <summary>
	/// Dependencies run first, so a dependency must never lead back to this process, or no valid
	/// order exists.
	/// </summary>
	public interface IDependency
	{
		/// <summary>
		///  Any one needs a post-process must have a dependency list.<br />
		///  Post-processes that are listed as a dependency <br />
		///  will always execute before this one.
		/// </summary>
		IList<IPostProcessable> Dependencies {get;}
	}
}
