/*
 * Names the three levels that every Log.Write call in these files tags its message with.
 */
namespace EvsaBex.MessageServices.BusinessClasses
{
    public enum LogLevel
    {
        Detailed,
        Normal,
        ExceptionOnly
    }
}
