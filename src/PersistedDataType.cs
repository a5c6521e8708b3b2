/// <summary>
/// Kinds of persisted data record, with None as zero.
/// </summary>
public enum PersistedDataType
{
    None,
    PersistedData,
    UserTrackingData,
    SocialNetworkIdToGuidMap,
    DeviceIdToGuidMap,
    DeletedGuids,
    GuidResponse
}
