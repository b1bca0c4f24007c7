/*
 * Reports whether a Message is usable: false when it is null or its Request is null or empty.
 * Because this is an extension method, it can be called on a null reference.
 */
using HttpServiceCL.Models;

namespace HttpServiceCL
{
    public static class Extensions
    {
        public static bool IsValid(this Message model)
        {
            if (model == null || string.IsNullOrEmpty(model.Request))
                return false;

            return true;
        }
    }
}
