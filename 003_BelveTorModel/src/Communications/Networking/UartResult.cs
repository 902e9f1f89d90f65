namespace BelveTor.Communications.Networking
{
    /// <summary>
    /// Result codes of a sensor's commands, a login among them.
    /// </summary>
    public enum UartResult : uint
    {
        CMD_OK = 0,
        CMD_LOGIN_OK,
        CMD_ALREADY_LOGGED_IN,
        CMD_NOT_LOGGED_IN,
        CMD_LOGIN_NO_MATCH,
        CMD_LOGIN_INVALID_PASSWORD,
        CMD_LOGIN_GUESTID_NOT_FOUND,
    }
}
