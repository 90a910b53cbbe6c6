/*
 * Lists six job states; Queueing, value 0, is what an unset JobStatus field holds.
 */
namespace SafePrinter.Client.Services
{
    /// <summary>
    /// 作业状态，在JobStatusModel的XML中以名称出现
    /// </summary>
    public enum JobStatus
    {
        Queueing,
        Processing,
        Printing,
        Completed,
        Cancelled,
        Failed
    }
}
