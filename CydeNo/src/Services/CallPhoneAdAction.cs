/*
 * An ad action that dials a phone number: the number is the call-to-action's Data, and Execute
 * runs CallPhoneCommand with it before the base AdAction.Execute handles the placement. ActionType
 * always reports Call.
 */
using CydeNo.Services.Dto.Ads;
using CydeNo.UIComponents.Ads;
using CydeNo.UIProcess.Commands;

namespace CydeNo.Services
{
    public class CallPhoneAdAction : AdAction
    {
        private readonly string phoneNumber;
        private readonly CallPhoneCommand command;

        public CallPhoneAdAction(TeaserCallToActionResponse action) : base(action)
        {
            phoneNumber = action.Data;
            command = new CallPhoneCommand(null);
        }

        public override AdActionType ActionType
        {
            get { return AdActionType.Call; }
        }

        public override void Execute(AdActionPlacement placement)
        {
            command.Execute(phoneNumber);
            base.Execute(placement);
        }
    }
}
