/*
 * Compares objects by identity: Equals uses the object == operator, which compares references for
 * object-typed operands, and null hashes to 0.
 */
using System.Collections.Generic;

namespace Elvadex.Common
{
    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }
        public override int GetHashCode(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            
            return obj.GetHashCode();
        }
    }
}
