/*
 * Represents the outcome of a block model projection as either a success carrying mesh entities or
 * a failure carrying a message, and callers must build it through the two static factories because
 * the constructor is private. A failure result leaves MeshByMaterials null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace BlockModel
{
    /// <summary>
    /// Data structure containing the result of the block model projection. The result contains a group of mesh entities used in visualization.
    /// </summary>
    public class ProjectionResult
    {
        public bool IsSuccess { get; private set; }

        public IEnumerable<Entity> MeshByMaterials { get; private set; }

        /// <summary>
        /// The constructor always overwrites this initializer, so a failure built with a null
        /// message ends up with a null ErrorMessage.
        /// </summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        private ProjectionResult(bool isSuccess, string errorMsg, IEnumerable<Entity> meshByMaterials = null)
        {
            this.IsSuccess = isSuccess;
            this.MeshByMaterials = meshByMaterials;
            this.ErrorMessage = errorMsg;
        }

        public static ProjectionResult MakeFailureResult(string errorMsg)
        {
            return new ProjectionResult(false, errorMsg);
        }

        public static ProjectionResult MakeSuccessResult(IEnumerable<Entity> meshByMaterials)
        {
            // Rejects null or empty input so that every success result holds at least one entity.
            if (meshByMaterials == null || !meshByMaterials.Any())
            {
                throw new ArgumentException("Mesh by materials cannot be null or empty.");
            }

            return new ProjectionResult(true, string.Empty, meshByMaterials);
        }
    }

    /// <summary>
    /// MeshBlockModelProjector turns this exception's message into a failure result, while any
    /// other exception gets a generic message.
    /// </summary>
    public class BlockModelProjectionException : Exception
    {
        public BlockModelProjectionException() : base()
        {
        }

        public BlockModelProjectionException(string message) : base(message)
        {
        }
    }
}
