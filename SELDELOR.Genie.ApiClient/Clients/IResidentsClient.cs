/*
 * Contract for fetching a resident's picture and logging resident activity.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
	public interface IResidentsClient
	{
		/// <summary>
		/// When the caller omits size, it defaults to "medium".
		/// </summary>
		string GetPictureBase64(int residentId, string size = "medium");

		/// <summary>
		/// Under the nullable annotation, activityData may be passed as null.
		/// </summary>
		void LogActivity(int residentId, int activityType, ResidentActivityData? activityData);
	}
}
