// Stands in for Prism.Core's SubscriptionToken: names one subscription to an event.
using System;

namespace Prism.Events
{
    /// <summary>Names one subscription; disposing it unsubscribes.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid token = Guid.NewGuid();
        private Action<SubscriptionToken> unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            this.unsubscribeAction = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && token.Equals(other.token);

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => token.GetHashCode();

        public void Dispose()
        {
            unsubscribeAction?.Invoke(this);
            unsubscribeAction = null;
        }
    }
}
