/*
 * Carries a call's outcome: a success flag, a result payload string and a message string.
 */
namespace sysBaseRequestResult
{
    public class requestResult
    {
        public bool success;
        public string result;
        public string message;
    }
}
