namespace GALMEZA.Mathematics
{
    public static class GeometryUtilities
    {
        /// <summary>
        /// Whether the angle (degrees) lies on the arc that runs from low to high, wrapping past
        /// 360 when low is greater than high (340 → 20 holds 350 and 10).
        /// </summary>
        public static bool IsArcInRange(double angle, double low, double high)
        {
            angle = Normalize(angle);
            low = Normalize(low);
            high = Normalize(high);

            return low <= high
                ? angle >= low && angle <= high
                : angle >= low || angle <= high;
        }

        private static double Normalize(double angle)
        {
            angle %= 360.0;
            return angle < 0 ? angle + 360.0 : angle;
        }
    }
}
