/*
 * Payload of OnUpdateRequiredEvent: the validate response and a flag that is true only for a
 * MUST_UPDATE log-in in AuthenticateChallenge.
 */
namespace GARRADEX.SpineClient.Events
{
    public class OnUpdateDetails
    {
        public OnUpdateDetails(ValidateResponse validateResponse, bool isMustUpdatedChecked)
        {
            this.ValidateResponse = validateResponse;
            this.IsMustUpdatedChecked = isMustUpdatedChecked;
        }

        public ValidateResponse ValidateResponse { get; private set; }

        public bool IsMustUpdatedChecked { get; private set; }
    }
}
