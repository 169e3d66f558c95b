namespace Zallevia.LMS.Utilities
{
    /// <summary>
    /// IntegrationLog statuses, stored and compared as their names.
    /// </summary>
    public enum Status
    {
        New,
        Sent,
        Success,
        Error,
        Pending
    }

    /// <summary>
    /// IntegrationLog type names, compared with the log's LogType.
    /// </summary>
    public enum Type
    {
        ProductCreate,
        ProductUpdate,
        Subscribe,
        Unsubscribe,
        Credit
    }

    /// <summary>
    /// The order's OrderTypeID; other values are regular orders.
    /// </summary>
    public enum OrderTypes
    {
        Cancellation = 2
    }
}
