/*
 * Signals a block model projection failure; MeshBlockModelProjector returns its message as the
 * failure result's error text.
 */
using BlockModel;
using devDept.Eyeshot.Entities;

using devDept.Geometry;

using System;

namespace LORRAVIA
{
    public class BlockModelProjectionException : Exception
    {
        public BlockModelProjectionException() { }

        public BlockModelProjectionException(string message) : base(message) { }
    }
}
