namespace BelveTor.Services
{
    /// <summary>
    /// The access a login gives, as the sensor's answers and ApplicationService.AttemptLogin
    /// number them: ACCESS_ALLOWED (UartResult.CMD_OK) is full access; the restricted and master
    /// user levels number as in the sensor's discovery login.
    /// </summary>
    public enum LoginResponses : uint
    {
        ACCESS_ALLOWED = 0,
        ACCESS_RESTRICTED = 4,
        ACCESS_MASTER_USER = 5,
        NOT_USING_LS_PWORD = 6,
        ACCESS_NO_LOGIN_REQUIRED = 7,
    }
}
