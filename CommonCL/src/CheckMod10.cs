namespace CommonCL
{
    /// <summary>
    /// The check digit rule of bank routing (transit) numbers.
    /// </summary>
    public static class CheckMod10
    {
        private static readonly int[] _weights = { 3, 7, 1, 3, 7, 1, 3, 7, 1 };

        /// <summary>
        /// True for nine digits whose weighted sum (weights 3, 7, 1 repeated) is a multiple of
        /// 10, e.g. "011000015". Null, another length or a non-digit gives false.
        /// </summary>
        public static bool IsValid(string routingNumber)
        {
            if (routingNumber == null || routingNumber.Length != _weights.Length)
            {
                return false;
            }
            int sum = 0;
            for (int i = 0; i < routingNumber.Length; i++)
            {
                if (routingNumber[i] < '0' || routingNumber[i] > '9')
                {
                    return false;
                }
                sum += (routingNumber[i] - '0') * _weights[i];
            }
            return sum % 10 == 0;
        }
    }
}
