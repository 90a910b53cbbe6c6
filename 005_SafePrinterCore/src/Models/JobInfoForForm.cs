namespace SafePrinter.Core.Models
{
	/// <summary>
	/// Plain fields with empty-string defaults, so a form can read them without a null check.
	/// </summary>
	public class JobInfoForForm
	{
        /// <summary>
        /// 文件名称
        /// </summary>
        public string JobName = "";
		
		/// <summary>
		/// 密级
		/// </summary>
		public string Secs = "";
	}
}
