using System;

namespace SafePrinter.Tools
{
   /// <summary>   
    /// Post数据格式   
    /// </summary>   
    public enum PostDataType
    {
        String,
        /// <summary>
        /// Members have no explicit values, so String is 0, Byte is 1 and FilePath is 2; reordering
        /// members changes the stored numbers.
        /// </summary>
        Byte,
        /// <summary>   
        /// 传文件   
        /// </summary>   
        FilePath
    }
    /// <summary>   
    /// 返回结果数据的格式   
    /// </summary>   
    public enum ResultType
    {
        /// <summary>   
        /// 字符串格式   
        /// </summary>   
        String,
        /// <summary>   
        /// Byte格式   
        /// </summary>   
        Byte
    }

    /// <summary>   
    /// 返回结果数据的格式Cookie格式   
    /// </summary>   
    public enum ResultCookieType
    {
        /// <summary>   
        /// 字符串格式   
        /// </summary>   
        String,
        /// <summary>   
        /// CookieCollection格式   
        /// </summary>   
        CookieCollection
    }
}
