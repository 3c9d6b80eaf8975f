using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient.Events;

namespace Core.Presenters
{
    /// <summary>
    /// Shows the messages that other parts ask for (such as a blocked PIN) on the message form.
    /// </summary>
    public class MessagePresenter : IMessageObserver
    {
        private readonly IMessageForm _view;

        public MessagePresenter(IMessageForm view, IEventAggregator eventAggregator)
        {
            _view = view;

            eventAggregator.GetEvent<OnMessageRequiredEvent>()
                .Subscribe(x => _view.ShowForm(x.Title, x.Message, x.Link));
            eventAggregator.GetEvent<OnMessageRequiredEvent2>()
                .Subscribe(x => _view.ShowForm2(x.Title, x.BecauseMessage, x.LinkAddress, x.LinkMessage, x.EndMessage));
        }

        public void Start()
        {
            _view.AttachPresenter(this);
        }

        public void HideView()
        {
            _view.IsVisible = false;
        }
    }
}
