/*
 * Loads CAD entities from a DUF file on a background task and converts them on the calling thread.
 * The task pushes each loaded entity into a concurrent queue. The caller polls that queue and
 * passes every item to the OutputDestination, whose accumulated list is then returned. Dispose
 * releases the underlying DUF implementation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Deswik.Duf;
using Deswik.Entities;
using Deswik.Entities.Cad;
using Deswik.Serialization;
using EntityEyeshot = devDept.Eyeshot.Entities.Entity;
using PointDevDept = devDept.Geometry.Point3D;

namespace LORRAVIA.IO.DUF
{
    public class DufWrapper : IDufWrapper, IDisposable
    {
        private readonly OutputDestination _doc;
        private readonly DufImplementation _duf;

        public void Dispose()
        {
            _duf?.Dispose();
        }

        public DufWrapper(string path, OutputDestination doc)
        {
            _doc = doc;
            _duf = new DufImplementation(path, new Deswik.Entities.Cad.Activator(), new Upgrader());
        }

        public List<EntityEyeshot> LoadEntities()
        {
            var dufGuidReferences = new GuidReferences();
            return LoadEntitiesInternal(null, dufGuidReferences);
        }

        /// <summary>
        /// A null layer leaves ParentIds null, so entities are not filtered by parent; otherwise
        /// only children of that layer are requested. Only category 0 is requested either way.
        /// </summary>
        private List<EntityEyeshot> LoadEntitiesInternal(Guid? layerGuid, GuidReferences dufGuidReferences)
        {
            var loadedItems = new ConcurrentQueue<BaseEntity>();
            List<Guid?> parents = null;
            if (layerGuid.HasValue)
            {
                parents = new List<Guid?> { layerGuid };
            }

            var taskLoad = Task.Run(() => _duf.LoadFromLatestWithConcurrentQueue(loadedItems, dufGuidReferences, new FilterCriteria { ParentIds = parents, Categories = new List<int> { 0 } }));
            // Keeps draining after the task ends so items queued last are still handled. A faulted
            // load ends the loop and its exception is rethrown after it.
            while (TaskNotFinished(taskLoad) || !loadedItems.IsEmpty)
            {
                // When the queue is momentarily empty the loop sleeps 10 ms instead of spinning.
                if (!loadedItems.TryDequeue(out var item))
                    Thread.Sleep(10);
                else
                    _doc.Loaded(item);
            }
            taskLoad.GetAwaiter().GetResult();

            // This is the destination's own list, so a second load through the same destination
            // appends to the entities of the first.
            return _doc.DUFEnts;
        }

        /// <summary>
        /// Canceled, Faulted and RanToCompletion are the three final task states; any other status
        /// means the load may still queue items.
        /// </summary>
        private static bool TaskNotFinished(Task task) =>
            task.Status != TaskStatus.Canceled &&
            task.Status != TaskStatus.Faulted &&
            task.Status != TaskStatus.RanToCompletion;
    }
}
