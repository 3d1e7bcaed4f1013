/// <summary>
/// Definitions of status codes from the server application.
/// These codes combine the range [0;-127].
/// </summary>
public enum StatusCodeDef
{
    OK                              = 0x00,

    /// <summary>
    /// All failure codes are negative, keeping them apart from OK at zero.
    /// </summary>
    UNKNOWN_JSON                    = -0x60,
    NOT_JSON_DATA                   = -0x63,

    /// <summary>
    /// Codes from -0x64 to -0x68 cover social network request failures.
    /// </summary>
    FBREQ_ERROR                     = -0x64,
    FBREQ_ERROR_SERVER_PARSING      = -0x65,
    FBREQ_OAUTH_EXCEPTION           = -0x66,
    FBREQ_NOTDEFINED_EXCEPTION      = -0x67,
    FBREQ_MISSING_COOKIE            = -0x68,
}
