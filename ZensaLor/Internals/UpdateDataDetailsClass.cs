/*
 * Plain holder for update information, description and change log text, each defaulting to empty.
 */
namespace ZensaLor.Internals
{
	public class UpdateDataDetailsClass
	{
		public string UpdateInfo { get; set; } = "";
		public string Description { get; set; } = "";
		public string ChangeLog { get; set; } = "";
	}
}
