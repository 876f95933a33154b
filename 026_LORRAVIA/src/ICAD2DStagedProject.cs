/*
 * Extends the 2D project contract with staging; implementers must also satisfy the staged-project
 * and dependency contracts and accept stage updates.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LORRAVIA {
    public interface ICAD2DStagedProject :  ICAD2DProject,  LORRAVIA.AppActions.IAppActionManagerContainer, IStagedProject, IProjectDependency
    {

        #region public functions for LORRAVIA.ICAD2DStagedProject


        void UpdateStages(List<Stage> update_stages);


        #endregion

    }

}
