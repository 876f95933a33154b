namespace LORRAVIA.PostProcess
{
    public interface IPostProcessable
    {
        /// <summary>
        ///     Indicates if the post process can be done for the project its
        /// in. Generally does not guarantee that the process will be successful. For example,
        /// the post-processing may be interrupted, or the post-process may take too long to
        /// complete. Thus the expensive pre-check is saved for execution pipeline stage.<br />
        /// 
        ///     In practice, the implementation can decide whether it shall carry out checks
        /// for concurrency of the post processes and whether this post process is expensive.
        /// </summary>
        bool IsPostProcessable();

        /// <summary>
        /// Execute a post-process on the project.  The calling code should not rely on the result
        /// of this to indicate success.  It should only rely on the result to indicate that the
        /// process indicated failure.
        /// 
        ///     Even when failure is indicated, the calling code needs not rollback the project to
        /// handle it if exception handling gets in the way of a smooth rollback.  In fact,
        /// a later stage of the pipeline will do a rollback anyway when the rollback flag is set.
        /// </summary>
        PostProcessResult DoPostProcess();


        /// <summary>
        /// Read success from here, not from DoPostProcess, whose result can only be relied on to
        /// report failure.
        /// </summary>
        bool ProcessSucceed {get;}
    }
}
