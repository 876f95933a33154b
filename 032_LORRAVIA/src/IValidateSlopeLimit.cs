/*
 * Validates slope limit data. Existing limits are supplied through a separate call, and the old
 * limit is optional, defaulting to null.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IValidateSlopeLimit
    {
        void SetExistingLimits(List<SlopeLimitGeometryNode> existingSlopeLimits);
        bool ValidateSlopeLimit(SlopeLimitData limitData, SlopeLimitData oldLimitData = null);
    }
}
