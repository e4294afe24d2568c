/*
 * A typed GameSparks request for the HIGHEST_LEVEL leaderboard: the constructor fixes the short
 * code, SetEntryCount limits how many entries come back, and each reply is wrapped as
 * LeaderboardDataResponse_HIGHEST_LEVEL.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;


namespace GameSparks.Api.Requests{
	public class LeaderboardDataRequest_HIGHEST_LEVEL : GSTypedRequest<LeaderboardDataRequest_HIGHEST_LEVEL, LeaderboardDataResponse_HIGHEST_LEVEL>
	{
		public LeaderboardDataRequest_HIGHEST_LEVEL() : 
				base("LeaderboardDataRequest")
		{
			request.AddString("leaderboardShortCode", "HIGHEST_LEVEL");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LeaderboardDataResponse_HIGHEST_LEVEL(response);
		}

		
		public LeaderboardDataRequest_HIGHEST_LEVEL SetEntryCount( long entryCount )
		{
			request.AddNumber("entryCount", entryCount);
			// Returns itself, so setters chain before sending.
			return this;
		}
	}
}
