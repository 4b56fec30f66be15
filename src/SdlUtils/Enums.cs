namespace SdlUtils.Enums
{
    public enum ActivityCategory
    {
        Control,
        ContentAndReports
    }

    /// <summary>
    /// The channels the CRS serves; ChannelManagement.Channel.ChannelTypes uses the same numbers.
    /// </summary>
    public enum ChannelID
    {
        BookingCom = 1,
        AirBNB = 2,
        Connect = 3
    }

    public enum ProductTypeTypes
    {
        RoomType = 1
    }

    public enum RateType
    {
        Single = 1,
        PerUnit = 2,
        onRequest = 0
    }
}
