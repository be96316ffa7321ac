// Error codes the client names itself: the server's codes, whose messages are in the language table (errorData).
public enum ErrorCode
{
    Error_CustomerTimesTodayToLimit = 90223,
}
