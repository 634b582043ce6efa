using System;

namespace FendeVio.Core.Util
{
    public static class MathHelper
    {
        public const double HalfPI = Math.PI / 2;
    }
}
