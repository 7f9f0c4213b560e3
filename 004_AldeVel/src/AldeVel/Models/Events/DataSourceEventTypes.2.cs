namespace AldeVel.Models.Events {
    public enum DataSourceEventTypes {
        UnknownEvent,
        DataSourceChanged,
        SyncNow
    }
}
