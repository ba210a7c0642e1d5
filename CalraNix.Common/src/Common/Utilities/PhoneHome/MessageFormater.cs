namespace Common.Utilities.PhoneHome
{
    /// <summary>
    /// How a message's body is written: Xml, Default and Prs as XML of the message model, Text and
    /// JSON as JSON text.
    /// </summary>
    internal enum MessageFormater
    {
        Default,
        Prs,
        Text,
        JSON,
        Xml
    }
}
