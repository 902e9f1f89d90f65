namespace BelveTor.Communications.Networking
{
    /// <summary>
    /// Result codes of a sensor's commands, a login among them. An accepted login is CMD_OK, the
    /// full access level (LoginResponses.ACCESS_ALLOWED); the other codes lie apart from the
    /// access levels.
    /// </summary>
    public enum UartResult : uint
    {
        CMD_OK = 0,
        CMD_LOGIN_OK = 0x100,
        CMD_ALREADY_LOGGED_IN,
        CMD_NOT_LOGGED_IN,
        CMD_LOGIN_NO_MATCH,
        CMD_LOGIN_INVALID_PASSWORD,
        CMD_LOGIN_GUESTID_NOT_FOUND,
    }
}
