/*
 * Builds an around-me leaderboard request that is fixed to the HIGHEST_LEVEL leaderboard. The
 * constructor sets the operation name and the short code. Each setter adds one field to the
 * inherited request object and returns the same instance, so calls can be chained. BuildResponse
 * wraps the reply in the matching typed response.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;


namespace GameSparks.Api.Requests{
	public class AroundMeLeaderboardRequest_HIGHEST_LEVEL : GSTypedRequest<AroundMeLeaderboardRequest_HIGHEST_LEVEL, AroundMeLeaderboardResponse_HIGHEST_LEVEL>
	{
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL() : 
				base("AroundMeLeaderboardRequest")
		{
			// The short code is set once here, so every instance targets this leaderboard without
			// the caller supplying it.
			request.AddString("leaderboardShortCode", "HIGHEST_LEVEL");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			// Typing the reply this way gives callers the entry accessors that expose level.
			return new AroundMeLeaderboardResponse_HIGHEST_LEVEL(response);
		}

		
		/// <summary>
		/// Each setter writes under its own key, and setters may be called in any order.
		/// </summary>
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetEntryCount( long entryCount )
		{
			request.AddNumber("entryCount", entryCount);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetFriendIds( System.Collections.Generic.List<string> friendIds )
		{
			request.AddStringList("friendIds", friendIds);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetIncludeFirst( long includeFirst )
		{
			request.AddNumber("includeFirst", includeFirst);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetIncludeLast( long includeLast )
		{
			request.AddNumber("includeLast", includeLast);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetSocial( bool social )
		{
			request.AddBoolean("social", social);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetTeamIds( System.Collections.Generic.List<string> teamIds )
		{
			request.AddStringList("teamIds", teamIds);
			return this;
		}
		
		public AroundMeLeaderboardRequest_HIGHEST_LEVEL SetTeamTypes( System.Collections.Generic.List<string> teamTypes )
		{
			request.AddStringList("teamTypes", teamTypes);
			return this;
		}
	}
}
