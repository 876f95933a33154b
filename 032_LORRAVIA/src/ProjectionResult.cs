/*
 * Carries the outcome of a projection: either a success with a non-empty set of per-material
 * entities, or a failure with a message and no entities. Because the constructor is private, the
 * two factory methods are the only way to build one, and they keep those pairings consistent.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace LORRAVIA
{
    public class ProjectionResult
    {
        public bool IsSuccess { get; private set; }

        public IEnumerable<Entity> MeshByMaterials { get; private set; }

        /// <summary>
        /// Empty for successes and set to the caller's message for failures.
        /// </summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        private ProjectionResult(bool isSuccess, string errorMsg, IEnumerable<Entity> meshByMaterials = null)
        {
            IsSuccess = isSuccess;
            MeshByMaterials = meshByMaterials;
            ErrorMessage = errorMsg;
        }

        public static ProjectionResult MakeFailureResult(string errorMsg)
        {
            return new ProjectionResult(false, errorMsg, null);
        }

        public static ProjectionResult MakeSuccessResult(IEnumerable<Entity> meshByMaterials)
        {
            // Rejecting empty input guarantees that a successful result has at least one entity;
            // callers get an exception instead.
            if (meshByMaterials == null || !meshByMaterials.Any())
            {
                throw new ArgumentException("Mesh by materials cannot be null or empty.");
            }

            return new ProjectionResult(true, string.Empty, meshByMaterials);
        }

    }


}
