// Stands in for Prism.Core's ThreadOption: on which thread a subscriber is called.
namespace Prism.Events
{
    /// <summary>On which thread a subscriber receives an event.</summary>
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes.</summary>
        PublisherThread,

        /// <summary>On the UI thread (the synchronization context the aggregator was made on).</summary>
        UIThread,

        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread,
    }
}
