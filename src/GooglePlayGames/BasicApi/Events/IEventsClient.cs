namespace GooglePlayGames.BasicApi.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for the Play Games SDK Events operations.
    /// </summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Fetch all events using the specified data source.
        /// The callback will be executed with the response code and event
        /// data after the call to retrieve the event data is complete.
        /// </summary>
        /// <param name="source">Data source for the event data.</param>
        /// <param name="callback">Callback to be executed after the event data
        /// has been retrieved.</param>
        void FetchAllEvents(DataSource source,
            Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Fetches the event by eventId.
        /// The callback will be executed with the response code and event
        /// data after the call to retrieve the event data is complete.
        /// </summary>
        /// <param name="source">Data source for the event data.</param>
        /// <param name="eventId">Event Id.</param>
        /// <param name="callback">Callback to be executed after the event data
        /// has been retrieved.</param>
        void FetchEvent(DataSource source,
                string eventId,
                Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments an event. Triggers the callback if the number of new
        /// steps satisfies an achievement condition.
        /// </summary>
        /// <param name="eventId">Event ID of the event to increment.</param>
        /// <param name="stepsToIncrement">Number of steps to increment by.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
