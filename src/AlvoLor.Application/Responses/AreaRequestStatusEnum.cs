/*
 * Two outcomes for an area request, where AutomaticallySwapped is the default zero value.
 */
namespace AlvoLor.Application.Responses
{
    public enum AreaRequestStatusEnum
    {
        AutomaticallySwapped,
        ManualConfirmationRequired,
    }
}
