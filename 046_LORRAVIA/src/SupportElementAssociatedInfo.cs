/*
 * Immutable triple of geometry index, external id and face id used to restore a pile's
 * association; a null external id is stored as an empty string.
 */
using System;

namespace LORRAVIA
{
    public readonly struct SupportElementAssociatedInfo
    {
        public SupportElementAssociatedInfo(int geometryIndex, string externalId, int faceId)
        {
            GeometryIndex = geometryIndex;
            ExternalId = externalId ?? String.Empty;
            FaceId = faceId;
        }

        public int GeometryIndex { get; }
        public string ExternalId { get; }
        public int FaceId { get; }
    }
}
